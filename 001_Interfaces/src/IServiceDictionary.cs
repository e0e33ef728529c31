namespace Interfaces
{
    public interface IServiceDictionary : IServiceParametersProvider
    {
        System.Collections.Generic.IEnumerable<Garvifen.BusinessObjects.Service.ServiceInfo> AdditionalServices { get; }

        Garvifen.BusinessObjects.Service.ServiceInfo FindMobileAdditionalService(string phoneNumber, bool isExactCode = false, decimal? needAddAmount = null);

        /// <summary>
        /// Commissions of each service, by service id.
        /// </summary>
        System.Collections.Generic.IDictionary<int, System.Collections.Generic.IEnumerable<Garvifen.BusinessObjects.Commission>> ServicesCommissions { get; }

        /// <summary>
        /// Reads the service dictionary at start-up.
        /// </summary>
        void Load();

        /// <summary>
        /// Reads the dictionary again after an update; needFullUpdate also rebuilds what depends on it.
        /// </summary>
        void Reload(bool needFullUpdate = true);

        /// <summary>
        /// Services whose entry page is the given page.
        /// </summary>
        System.Collections.Generic.IEnumerable<Garvifen.BusinessObjects.Service.ServiceInfo> GetServicesByPage(string page);
    }
}
