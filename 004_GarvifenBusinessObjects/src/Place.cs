/*
 * Serializes a place by its decimal PlaceID alone, under data contract name Place with an empty
 * namespace.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Место (населенный пункт, адрес).
    /// </summary>
    [Serializable]
    [DataContract(Name = "Place", Namespace = "")]
    public class Place
    {
        [DataMember]
        public decimal PlaceID { get; set; }
    }
}
