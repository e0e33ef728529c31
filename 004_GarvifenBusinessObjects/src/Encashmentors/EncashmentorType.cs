/*
 * Names an encashmentor category; equality follows EncashmentorTypeId while CompareTo orders by
 * Name with ordinal comparison.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Encashmentors
{
    [DataContract(Name = "EncashmentorType", Namespace = "")]
    public class EncashmentorType : IComparable
    {
        [DataMember]
        public int? EncashmentorTypeId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DescText { get; set; }

        public EncashmentorType(int? encashmentorTypeId, string name, string descText)
        {
            EncashmentorTypeId = encashmentorTypeId;
            Name = name;
            DescText = descText;
        }

        /// <summary>
        /// Used where only the id is known, as EncashmentorData does when it builds a stub through
        /// an object initializer.
        /// </summary>
        public EncashmentorType()
        {
            
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Throws ArgumentException for null or any argument that is not an EncashmentorType.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is EncashmentorType)
            {
                EncashmentorType c = obj as EncashmentorType;
                return String.Compare(Name, c.Name, StringComparison.Ordinal);
            }
            throw new ArgumentException("Object is not a EncashmentorType");
        }

        /// <summary>
        /// Two types with null ids are equal; names and descriptions are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            EncashmentorType c = obj as EncashmentorType;
            if ((System.Object)c == null)
                return false;

            return (EncashmentorTypeId == c.EncashmentorTypeId);
        }
    }
}
