using Interfaces.ClientService;
using Garvifen.BusinessObjects.Ad;

namespace Interfaces
{
    /// <summary>
    /// Chooses the banner to show for a place (and service), and keeps the last one shown.
    /// </summary>
    public interface IAdProvider
    {
        AdData LastAd { get; set; }

        AdData Get(AdPlace place, int? serviceId = null);

        bool ContainsAdFor(AdPlace place, int? serviceId);

        AdData GetLastAd();

        void ChoosingOfAdByValidation(object sender, ValidationEventArgs args);
    }
}
