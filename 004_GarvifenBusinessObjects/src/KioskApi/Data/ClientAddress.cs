/*
 * Serializable client address: its id, a Place value, street, house and the client id it belongs
 * to.
 */
using System;

namespace Garvifen.BusinessObjects.KioskApi.Data
{
    [Serializable]
    public class ClientAddress
    {
        public long AddressId { get; set; }
        public Place PlaceId { get; set; }
        public string Street { get; set; }
        public string House { get; set; }
        public int ClientId { get; set; }
    }
}
