/*
 * Shows a QR code whose text is the service's QrUrl parameter, plus an optional popup image from
 * the service. ServicePopupImageLoader returns a display mode that drives four Visibility
 * properties. The QR content is hidden only in Banner mode, and each image placement appears only
 * in its own mode. Everything loads once, from the constructor.
 */
using System.Windows;
using System.Windows.Media;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Interfaces.DB;
using Garvifen.BusinessObjects.Service;
using Utilities;

namespace Dispatcher.Xaml.CityID
{
    /// <summary>
    ///     QR-код для авторизации в сервисе CityID
    /// </summary>
    public partial class CityIdQrToSite : Page
    {
        private IDBKioskData _kioskData;
        private string _qr;
        private ImageSource _popupImageSource;
        private ServicePopupImageMode _popupImageMode;

        /// <summary>
        /// Resolved through DependencyManager on first access and cached in _kioskData after that.
        /// </summary>
        private IDBKioskData KioskData => _kioskData ?? (_kioskData = DependencyManager.Resolve<IDBKioskData>());

        public CityIdQrToSite()
        {
            InitializeComponent();
            InitComponents();
        }

        public string Qr
        {
            get => _qr;
            set
            {
                // An unchanged value raises no notification.
                if (_qr == value) return;
                _qr = value;
                NotifyPropertyChanged(nameof(Qr));
            }
        }

        public ImageSource PopupImageSource
        {
            get => _popupImageSource;
            private set
            {
                _popupImageSource = value;
                NotifyPropertyChanged(nameof(PopupImageSource));
            }
        }

        public ServicePopupImageMode PopupImageMode
        {
            get => _popupImageMode;
            private set
            {
                _popupImageMode = value;

                NotifyPropertyChanged(nameof(PopupImageMode));
                // The visibility properties have no backing fields and are computed from the mode,
                // so bindings only refresh them when they are notified here.
                NotifyPropertyChanged(nameof(QrContentVisibility));
                NotifyPropertyChanged(nameof(UnderTextImageVisibility));
                NotifyPropertyChanged(nameof(BannerImageVisibility));
                NotifyPropertyChanged(nameof(BackgroundImageVisibility));
            }
        }

        /// <summary>
        /// In UnderText mode the QR content and the under-text image are visible, while the banner
        /// and background images are collapsed.
        /// </summary>
        public Visibility QrContentVisibility =>
            ToVisibility(PopupImageMode != ServicePopupImageMode.Banner);

        public Visibility UnderTextImageVisibility => ToVisibility(PopupImageMode == ServicePopupImageMode.UnderText);
        public Visibility BannerImageVisibility => ToVisibility(PopupImageMode == ServicePopupImageMode.Banner);
        public Visibility BackgroundImageVisibility => ToVisibility(PopupImageMode == ServicePopupImageMode.Background);

        /// <summary>
        /// Collapsed rather than Hidden, so hidden parts take no layout space.
        /// </summary>
        /// <summary>
        /// The QR carries the site address from the service's "QrUrl" parameter; the service's
        /// popup image, if any, is shown as its mode says.
        /// </summary>
        private void InitComponents()
        {
            Qr = ServiceParametersProvider.GetValue<string>("QrUrl");
            // The text goes to the QrCode control directly, as well as to the bound Qr property.
            QrCode.Text = Qr;

            ImageSource image;
            // TryLoad returns the mode and passes the image back through the out parameter; the
            // mode is set first, then the image source.
            PopupImageMode = ServicePopupImageLoader.TryLoad(ServiceParametersProvider, out image);
            PopupImageSource = image;
        }

        private static Visibility ToVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
