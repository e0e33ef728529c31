/*
 * Popup that turns a marked-up message into a vertical stack of text blocks, QR codes and images.
 * Each Message set parses the text with PopupContentParser and rebuilds the panel from scratch. A
 * segment that fails to render is logged and dropped, so the remaining segments still show. OK,
 * close and timeout all invoke OkAction first, then complete with OK, close the popup layer or
 * dialog, or run the base timeout. UnloadAction runs after the base window-closed handling.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Dispatcher.Commands;
using Dispatcher.Converters;
using Dispatcher.Helpers;
using Interfaces.Event.Dialog;
using log4net;
using Garvifen.BusinessObjects.Service;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Модальне вікно з багатим контентом: повідомлення розбивається на частини
    /// (текст, QR, картинка), які складаються у вертикальний стек.
    /// </summary>
    public partial class MessageBoxRichInfo
    {
        protected static readonly ILog Logger = LogManager.GetLogger("MessageBoxRichInfo");

        /// <summary>
        /// QR codes are always drawn at exactly 320 by 320.
        /// </summary>
        private const double QrSize = 320;
        //Рамки показу картинки: маленькі лишаються як є (StretchDirection=DownOnly).
        private const double ImageMaxWidth = 850;
        private const double ImageMaxHeight = 600;

        /// <summary>
        /// Each segment gets 12 above and 12 below, so neighbouring segments end up 24 apart.
        /// </summary>
        private static readonly Thickness SegmentMargin = new Thickness(0, 12, 0, 12);

        private string _message;

        public MessageBoxRichInfo()
        {
            InitializeComponent();
        }

        #region Public properties

        public Action OkAction { get; set; }
        public Action UnloadAction { get; set; }

        public string Message
        {
            get { return _message; }
            // Every set notifies and then rebuilds the whole panel, even when the text is
            // unchanged.
            set
            {
                _message = value;
                NotifyPropertyChanged("Message");
                BuildContent();
            }
        }

        #endregion

        #region Content construction

        private void BuildContent()
        {
            // Clearing first means a new Message replaces the old content instead of adding to it.
            // The textWrapper produced by the parse is applied to every text segment.
            ContentPanel.Children.Clear();
            string textWrapper;
            foreach (var segment in PopupContentParser.Parse(_message, out textWrapper))
            {
                var element = CreateElement(segment, textWrapper);
                if (element != null)
                {
                    ContentPanel.Children.Add(element);
                }
            }
        }

        /// <summary>
        /// Returns null for an image that fails to decode and for any segment that throws;
        /// BuildContent skips nulls, so one bad segment never hides the others.
        /// </summary>
        private UIElement CreateElement(PopupContentSegment segment, string textWrapper)
        {
            try
            {
                switch (segment.Kind)
                {
                    case PopupContentKind.Qr:
                        // Unlike pictures, a QR code gets a fixed size, so it is scaled up or down
                        // to fill 320 by 320.
                        return CreateImage(CreateQr(segment.Value), QrSize, QrSize, Stretch.Uniform);

                    case PopupContentKind.Image:
                        var source = CreateBase64Image(segment.Value);
                        return source == null ? null : CreateImage(source, ImageMaxWidth, ImageMaxHeight, Stretch.Uniform, true);

                    default:
                        // Any kind other than Qr and Image is shown as text, wrapped in a tag
                        // named by textWrapper. For example, wrapper "t" and value "Hi" give
                        // "<t>Hi</t>".
                        return CreateText(string.Format("<{0}>{1}</{0}>", textWrapper, segment.Value));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Не вдалося відобразити шматок попапа ({0})", segment.Kind), ex);
                return null;
            }
        }

        /// <summary>
        /// Font family and foreground use resource references, so they follow those resource keys
        /// if the resources change. Size 28, bold, with 36 line height.
        /// </summary>
        private TextBlock CreateText(string formattedText)
        {
            var result = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                FontSize = 28,
                FontWeight = FontWeights.Bold,
                LineHeight = 36,
                Margin = SegmentMargin
            };
            result.SetResourceReference(TextBlock.FontFamilyProperty, "BaseFont");
            result.SetResourceReference(TextBlock.ForegroundProperty, "MessageBoxForgroundBrush");
            Controls.Primitive.TextBlockFormattedText.SetFormattedText(result, formattedText);
            return result;
        }

        /// <summary>
        /// With maxOnly, MaxWidth and MaxHeight combine with DownOnly, so only oversized images
        /// shrink. A 1700 by 600 image becomes 850 by 300 under Uniform, while a 400 by 300 one
        /// keeps its size. Without maxOnly, the image gets a fixed Width and Height.
        /// </summary>
        private static Image CreateImage(ImageSource source, double width, double height, Stretch stretch, bool maxOnly = false)
        {
            var image = new Image
            {
                Source = source,
                Stretch = stretch,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = SegmentMargin
            };
            if (maxOnly)
            {
                image.MaxWidth = width;
                image.MaxHeight = height;
                image.StretchDirection = StretchDirection.DownOnly;
            }
            else
            {
                image.Width = width;
                image.Height = height;
            }
            return image;
        }

        private static ImageSource CreateQr(string text)
        {
            // The brush resource key is passed as the converter parameter. The "as" cast turns any
            // non-ImageSource result into null.
            return new TextToImageConverter().Convert(text, typeof(ImageSource), "DiiaQRBrush", CultureInfo.InvariantCulture) as ImageSource;
        }

        private static ImageSource CreateBase64Image(string value)
        {
            // A null result from DecodeImage becomes a skipped segment, logged only as a warning.
            // Bytes that decode but are not a valid image make EndInit throw, which CreateElement
            // catches.
            var bytes = PopupContentParser.DecodeImage(value);
            if (bytes == null)
            {
                Logger.Warn("Вміст <img> не є валідним base64, картинку пропускаємо");
                return null;
            }
            var bitmap = new BitmapImage();
            //OnLoad + Freeze: якщо байти некоректні, виняток піднімається прямо тут, а не в
            //момент першого рендеру попапа; Freeze дозволяє використання з іншого потоку.
            using (var stream = new MemoryStream(bytes))
            {
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
            }
            bitmap.Freeze();
            return bitmap;
        }

        #endregion

        #region PopupBox behaviour

        public override void WindowClosed()
        {
            base.WindowClosed();
            // The callback runs only after base processing has finished.
            UnloadAction?.Invoke();
        }

        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Користувач натиснув OK.");
            // OkAction runs before the completion event is raised.
            OkAction?.Invoke();
            RaiseDialogCompletedEvent(DialogResult.OK);
        }

        public override void TimerTimeout()
        {
            Logger.Info("Закриття MessageBox по таймауту.");
            // The timeout also fires OkAction, so the callback cannot tell a timeout from an OK
            // press.
            OkAction?.Invoke();
            base.TimerTimeout();
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Користувач натиснув закрити MessageBox.");
            OkAction?.Invoke();
            // A box shown over another popup closes its own layer through UIDispatcher, not
            // through the generic close command.
            if (IsPopupForPopup)
            {
                UIDispatcher.CloseDialogWindowForPopup(true);
            }
            else
            {
                WindowCommands.CloseDialogWindow.Execute(null);
            }
        }

        #endregion
    }
}
