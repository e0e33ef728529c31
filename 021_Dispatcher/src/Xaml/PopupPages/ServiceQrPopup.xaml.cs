/*
 * Popup that shows a service-specific QR code with an optional header, caption and image. On
 * construction it reads HeaderUid, QrUrl and QRLabel from the service parameters and translates
 * the two uids through the language context. It also asks ServicePopupImageLoader for an image and
 * a display mode. The mode alone decides which of the QR block, under-text image, banner and
 * background image are visible. Closing by the button or by timer timeout first clears the client
 * service context.
 */
namespace Dispatcher.Xaml.PopupPages
{
    using System.Windows;
    using System.Windows.Media;

    using Dispatcher.Commands;
    using Dispatcher.Controls;
    using Dispatcher.Controls.Containers;
    using Dispatcher.Helpers;

    using Interfaces;
    using Interfaces.Language;

    using Garvifen.BusinessObjects.Service;

    using Utilities;

    public partial class ServiceQrPopup : PopupBox
    {
        private string _url;

        private string _qRLabel;

        private string _qRHeader;

        /// <summary>
        /// Both services are resolved lazily through DependencyManager and kept in static fields,
        /// so the first lookup is reused by every later popup.
        /// </summary>
        private static IServiceParametersProvider _serviceParametersProvider;

        private static ILanguageContext languageContext;

        private ImageSource _popupImageSource;

        private ServicePopupImageMode _popupImageMode;

        public IServiceParametersProvider ServiceParametersProvider =>
            _serviceParametersProvider ?? (_serviceParametersProvider = DependencyManager.Resolve<IServiceParametersProvider>());

        protected ILanguageContext LanguageContext => languageContext
                ?? (languageContext = DependencyManager.Resolve<ILanguageContext>());

        public ServiceQrPopup()
        {
            InitializeComponent();

            LoadComponent();
        }

        public string URL
        {
            get
            {
                return this._url;
            }
            set
            {
                this._url = value;
                this.NotifyPropertyChanged("URL");
            }
        }

        public string QRHeader
        {
            get
            {
                return this._qRHeader;
            }
            set
            {
                this._qRHeader = value;
                this.NotifyPropertyChanged("QRHeader");
            }
        }

        public string QRLabel
        {
            get
            {
                return this._qRLabel;
            }
            set
            {
                this._qRLabel = value;
                this.NotifyPropertyChanged("QRLabel");
            }
        }

        public ImageSource PopupImageSource
        {
            get
            {
                return _popupImageSource;
            }
            private set
            {
                _popupImageSource = value;
                NotifyPropertyChanged(nameof(PopupImageSource));
            }
        }

        public ServicePopupImageMode PopupImageMode
        {
            get
            {
                return _popupImageMode;
            }
            // The four visibility properties are computed from the mode and have no setters, so
            // their change notifications are raised here.
            private set
            {
                _popupImageMode = value;
                NotifyPropertyChanged(nameof(PopupImageMode));
                NotifyPropertyChanged(nameof(QrContentVisibility));
                NotifyPropertyChanged(nameof(UnderTextImageVisibility));
                NotifyPropertyChanged(nameof(BannerImageVisibility));
                NotifyPropertyChanged(nameof(BackgroundImageVisibility));
            }
        }

        /// <summary>
        /// Mapping by mode: FullHeight shows only the banner. UnderText shows the QR block and the
        /// under-text image. Background shows the QR block and the background image. Any other mode
        /// shows only the QR block.
        /// </summary>
        public Visibility QrContentVisibility => ToVisibility(PopupImageMode != ServicePopupImageMode.FullHeight);

        public Visibility UnderTextImageVisibility => ToVisibility(PopupImageMode == ServicePopupImageMode.UnderText);

        public Visibility BannerImageVisibility => ToVisibility(PopupImageMode == ServicePopupImageMode.FullHeight);

        public Visibility BackgroundImageVisibility => ToVisibility(PopupImageMode == ServicePopupImageMode.Background);

        private static Visibility ToVisibility(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

        private void LoadPopupImage() {
            var mode = ServicePopupImageLoader.TryLoad(ServiceParametersProvider, out var image);

            // The image is assigned before the mode, so when the mode notifications reveal an
            // image element its source is already set.
            PopupImageSource = image;
            PopupImageMode = mode;
        }

        private void LoadComponent()
        {
            // Called after InitializeComponent, so the QrCode element exists. Each parameter that
            // comes back null is skipped, leaving its property unset.
            LoadPopupImage();

            string headerUid = this.ServiceParametersProvider.GetValue<string>("HeaderUid");
            if (headerUid != null)
            {
                this.QRHeader = this.LanguageContext.Translate(headerUid);
            }

            string qrUrl = this.ServiceParametersProvider.GetValue<string>("QrUrl");
            if (qrUrl != null)
            {
                this.URL = qrUrl;
                // The URL is both exposed as a property and pushed straight into the QrCode
                // control's Text.
                this.QrCode.Text = qrUrl;
            }

            var QRLabelUid = this.ServiceParametersProvider.GetValue<string>("QRLabel");
            if (QRLabelUid != null)
            {
                this.QRLabel = this.LanguageContext.Translate(QRLabelUid);
            }
        }

        private void CloseCick_Click(object sender, RoutedEventArgs e)
        {
            // The context is cleared before closing on either path. A popup opened from another
            // popup closes through UIDispatcher; any other popup closes through the
            // CloseDialogWindow command.
            this.ClienServiseContext.ClearContext(true);
            if (this.IsPopupForPopup)
            {
                UIDispatcher.CloseDialogWindowForPopup(true);
            }
            else
            {
                WindowCommands.CloseDialogWindow.Execute(null);
            }
        }

        public override void TimerTimeout()
        {
            // A timeout clears the context just as the close button does, then lets the base class
            // finish the timeout.
            this.ClienServiseContext.ClearContext(true);
            base.TimerTimeout();
        }
    }
}
