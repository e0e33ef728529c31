using System.Windows.Media.Imaging;
using Garvifen.BusinessObjects.QrNbu.Response;

namespace Dispatcher.Xaml.NCP.QrNbu.ViewModels
{
    /// <summary>
    /// One bank on the NBU QR bank list: its logo and the emitter it stands for.
    /// </summary>
    public class BankItem
    {
        public BitmapImage BankImage { get; set; }

        public Emitter Emitter { get; set; }

        public string Name => Emitter?.Name;

        /// <summary>The QR shown for this bank: its deeplink with the payment's QR payload.</summary>
        public string QrText => Emitter?.DeeplinkUrl;
    }
}
