namespace Interfaces.DB
{
    public interface IDBServerAddressManager
    {
        /// <summary>
        /// Server addresses listed per service type, with per-address state updates and a full list
        /// refresh.
        /// </summary>
        Garvifen.BusinessObjects.Address[] GetAddressesList(Garvifen.BusinessObjects.ServiceTypes type);
        void UpdateServerAddressState(Garvifen.BusinessObjects.Address address);
        void RefreshAddressesList(System.Collections.Generic.IList<Garvifen.BusinessObjects.Address> addresses);
    }
}
