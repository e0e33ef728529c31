using System.Threading.Tasks;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Talks to the payment system (UPS) of the terminal address.
    /// </summary>
    public interface IUPSManager
    {
        Task<UPSResponse> SendRequestAsync(UPSRequest request, int? terminalAddressId);
    }
}
