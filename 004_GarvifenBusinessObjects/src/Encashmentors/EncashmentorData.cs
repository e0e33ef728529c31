/*
 * Describes an encashment provider with its contacts, place, conditions and the terminal groups it
 * serves. Identity and ordering differ: Equals compares only EncashmentorId while CompareTo sorts
 * by Name, so sorted and id-based collections can treat duplicates differently.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Garvifen.BusinessObjects.Kiosk;

namespace Garvifen.BusinessObjects.Encashmentors
{
    [DataContract(Name = "EncashmentorData", Namespace = "")]
    public class EncashmentorData : IComparable
    {
        [DataMember]
        public int? EncashmentorId { get; set; }

        [DataMember]
        public EncashmentorType EncashmentorType { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DescText { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Phones { get; set; }

        [DataMember]
        public string AddressText { get; set; }

        [DataMember]
        public Place Place { get; set; }

        [DataMember]
        public bool Active { get; set; }

        [DataMember]
        public List<EncashmentCondition> EncashmentConditions { get; set; }

        /// <summary>
        /// String to display in edit window
        /// </summary>
        [DataMember]
        public string KioskGroupsStr { get; set; }

        /// <summary>
        /// Группы портала (терминалов), для которых доступна эта инкассация
        /// </summary>
        [DataMember]
        public List<KioskGroup> KioskGroups { get; set; }

        /// <summary>
        /// Every constructor chains here, so a constructed instance starts with an empty condition
        /// list; DataContractSerializer does not run constructors, so a deserialized one has the
        /// list only if the payload carried it.
        /// </summary>
        public EncashmentorData()
        {
            EncashmentConditions=new List<EncashmentCondition>();
        }

        /// <summary>
        /// Builds a type stub holding only the type id; its Name stays null.
        /// </summary>
        public EncashmentorData(int? encashmentorId, int encashmentorTypeId, string name)
            :this()
        {
            EncashmentorId = encashmentorId;
            EncashmentorType = new EncashmentorType { EncashmentorTypeId = encashmentorTypeId };
            Name = name;
        }

        public EncashmentorData(int? encashmentorId, int encashmentorTypeId, string name, string descText, string email,
            string phones, string addressText, decimal? placeId, bool active, string kioskGroupsStr, List<KioskGroup> kioskGroups)
            :this()
        {
            EncashmentorId = encashmentorId;
            EncashmentorType = new EncashmentorType { EncashmentorTypeId = encashmentorTypeId };
            Name = name;
            DescText = descText;
            Email = email;
            Phones = phones;
            AddressText = addressText;
            // Place is created only for a non-null id, holding just that id.
            if (placeId != null) Place = new Place { PlaceID = placeId.Value };
            Active = active;
            KioskGroupsStr = kioskGroupsStr;
            // The caller's list reference is stored as given.
            KioskGroups = kioskGroups;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Two instances both lacking an id compare equal, since lifted equality of two nulls is
        /// true.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            EncashmentorData d = obj as EncashmentorData;
            if ((System.Object) d == null)
                return false;

            return (EncashmentorId == d.EncashmentorId);
        }

        /// <summary>
        /// Ordinal name comparison; any other argument, null included, throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is EncashmentorData)
            {
                EncashmentorData d = obj as EncashmentorData;
                return String.Compare(Name, d.Name, StringComparison.Ordinal);
            }
            throw new ArgumentException("Object is not a EncashmentorData");
        }
    }
}
