/*
 * Shows a list of tickets in pages and renders the chosen ticket's XML receipt as an image.
 * Setting Tickets numbers every ticket into TicketItmesList, computes the page count and lets
 * TakeTickets copy the current page into TicketItmes and pick the first ticket with content as
 * CurrentItem. A change of CurrentItem converts that ticket's XML to HTML, with barcode and QR
 * tags turned into inline PNG images. HtmlRender then draws the HTML at ImageWidth by ImageHeight
 * into ImageSource. NextCommand and PreviousCommand move _currentPage and slice the page again, so
 * _currentPage, _pageSize and TicketItmesList must stay consistent.
 */
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Controls;
using Garvifen.BusinessObjects.Payments;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using TheArtOfDev.HtmlRenderer.WPF;
using Utilities.GenCode128;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Dispatcher.Controls
{
    /// <summary>
    /// Inputs are dependency properties, while IsMultiple, CanNext, CanPrevious, ImageSource and
    /// DisplayedRawCheck are plain properties announced through NotifyPropertyChanged.
    /// </summary>
    public class TicketDisplayer: BaseControl
    {
		/// <summary>
		/// Holds the HTML produced by ConvertXmlToHtml, not the XML given to the setter.
		/// </summary>
		private string _displayedRawCheck;
		private BitmapImage _imageSource;
		/// <summary>
		/// Most items that the first and last pages hold; middle pages hold one fewer.
		/// </summary>
		private int _ticketsCount = 8;
		/// <summary>
		/// Number of pages, not items per page; it is 0 when all tickets fit on one page.
		/// </summary>
		private int _pageSize;
		/// <summary>
		/// Zero-based index of the shown page, reset to 0 whenever Tickets is set.
		/// </summary>
		private int _currentPage;
		/// <summary>
		/// True while a CurrentItem change is being handled, so a nested CurrentItem change during
		/// that handling is skipped.
		/// </summary>
		private bool _modelHandled;

        /// <summary>
        /// ImageWidth and ImageHeight are the size passed to HtmlRender.RenderToImage; changing
        /// them alone does not re-render, because OnPropertyUpdated reacts only to Tickets and
        /// CurrentItem.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register(
                "ImageWidth",
                typeof(int),
                typeof(TicketDisplayer),
                new PropertyMetadata(0, PropertyChangedCallback));

        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register(
                "ImageHeight",
                typeof(int),
                typeof(TicketDisplayer),
                new PropertyMetadata(0, PropertyChangedCallback));

        public static readonly DependencyProperty TicketsProperty =
            DependencyProperty.Register(
                "Tickets",
                typeof(IEnumerable<Ticket>),
                typeof(TicketDisplayer),
                new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Holds only the current page's slice of TicketItmesList, rebuilt by TakeTickets.
        /// </summary>
        public static readonly DependencyProperty TicketsItmesProperty =
            DependencyProperty.Register(
                "TicketItmes",
                typeof(IEnumerable<TicketItem>),
                typeof(TicketDisplayer),
                new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty CurrentItemProperty =
            DependencyProperty.Register(
                "CurrentItem",
                typeof(TicketItem),
                typeof(TicketDisplayer),
                new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty AnimateProperty =
            DependencyProperty.Register(
                "Animate",
                typeof(bool),
                typeof(TicketDisplayer),
                new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty NextCommandProperty =
            DependencyProperty.Register(
                "NextCommand",
                typeof(ICommand),
                typeof(TicketDisplayer),
                new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty PreviousCommandProperty =
            DependencyProperty.Register(
                "PreviousCommand",
                typeof(ICommand),
                typeof(TicketDisplayer),
                new PropertyMetadata(null, PropertyChangedCallback));

        static TicketDisplayer()
        {
            // Makes WPF look up the default style keyed by TicketDisplayer rather than by the base
            // class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TicketDisplayer), new FrameworkPropertyMetadata(typeof(TicketDisplayer)));
        }

        public TicketDisplayer()
        {
            // Each instance gets its own commands; their can-execute checks read CanNext and
            // CanPrevious, which follow _currentPage and _pageSize.
            NextCommand = new RelayCommand(o => Next(), x => CanNext);
            PreviousCommand = new RelayCommand(o => Previous(), x => CanPrevious);
        }

        public int ImageWidth
        {
            get => (int) GetValue(ImageWidthProperty);
            set => SetValue(ImageWidthProperty, value);
        }

        public int ImageHeight
        {
            get => (int)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        public IEnumerable<Ticket> Tickets
        {
            get => (IEnumerable<Ticket>) GetValue(TicketsProperty);
            set
            {
                SetValue(TicketsProperty, value);
                // Numbers start at 1 and follow the full list, so an item keeps its Number on
                // every page; a null value gives an empty list and a single empty page.
                var i = 1;
                var ticketsList = new List<TicketItem>();
                foreach (var ticket in value ?? Enumerable.Empty<Ticket>())
                {
                    ticketsList.Add(new TicketItem
                    {
                        Number = i,
                        Ticket = ticket
                    });

                    i++;
                }

                TicketItmesList = ticketsList;
                _currentPage = 0;
                // Worked values with 8 per page: 8 tickets give 0 pages (no paging), 10 give
                // (10-8-1)/7+1+1 = 2, exactly 16 give 2, 20 give (20-16-1)/7+1+2 = 3, 30 give
                // 13/7+3 = 4.
                _pageSize = ticketsList.Count > _ticketsCount
                    ? ticketsList.Count / (double)_ticketsCount == 2
                        ? 2
                        : (ticketsList.Count - _ticketsCount * (ticketsList.Count <= _ticketsCount * 2 ? 1 : 2) - 1) / (_ticketsCount - 1) + 1 + (ticketsList.Count <= _ticketsCount * 2 ? 1 : 2)
                    : 0;

                TakeTickets();
            }
        }

        public IEnumerable<TicketItem> TicketItmes
        {
            get => (IEnumerable<TicketItem>) GetValue(TicketsItmesProperty);
            set => SetValue(TicketsItmesProperty, value);
        }

        public IEnumerable<TicketItem> TicketItmesList { get; set; }

        public TicketItem CurrentItem
        {
            get => (TicketItem)GetValue(CurrentItemProperty);
            set => SetValue(CurrentItemProperty, value);
        }

        public bool Animate
        {
            get => (bool) GetValue(AnimateProperty);
            set => SetValue(AnimateProperty, value);
        }

        public ICommand NextCommand
        {
            get => (ICommand) GetValue(NextCommandProperty);
            set => SetValue(NextCommandProperty, value);
        }

        public ICommand PreviousCommand
        {
            get => (ICommand) GetValue(PreviousCommandProperty);
            set => SetValue(PreviousCommandProperty, value);
        }

        /// <summary>
        /// Counts only the current page's items, not the whole list.
        /// </summary>
        public bool IsMultiple => TicketItmes?.Any() == true && TicketItmes?.Count() > 1;

        /// <summary>
        /// With _pageSize 0, both CanNext and CanPrevious are false, so no paging is offered.
        /// </summary>
        public bool CanNext => _currentPage < _pageSize - 1;

        public bool CanPrevious => _currentPage > 0;

        public BitmapImage ImageSource
        {
            get => _imageSource;
            set
            {
                if (Equals(_imageSource, value))
                {
                    return;
                }

                _imageSource = value;
                NotifyPropertyChanged();
            }
        }

		public string DisplayedRawCheck
		{
			get => _displayedRawCheck;
			set
			{
				if (_displayedRawCheck == value)
				{
					return;
				}

				// ConvertXmlToHtml runs before anything is stored, so malformed XML makes
				// XmlDocument.LoadXml throw and leaves the old value and notification untouched.
				_displayedRawCheck = ConvertXmlToHtml(value);
				NotifyPropertyChanged();
			}
		}

        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            if (args.Property.Name == "Tickets")
            {
                // Bindings write the dependency property through SetValue and skip the CLR setter,
                // so the setter is run again here to build the numbered list and the paging;
                // assigning the same value does not raise another change.
                Tickets = args.NewValue as IEnumerable<Ticket>;
                CurrentItem = TicketItmes.FirstOrDefault(x => !string.IsNullOrEmpty(x.Ticket.Content));
                NotifyButtons();
            }

            if (args.Property.Name == nameof(CurrentItem) && !_modelHandled)
            {
                _modelHandled = true;
                // When CurrentItem is null or has null content, the previous HTML and image remain
                // shown.
                if (CurrentItem != null && CurrentItem.Ticket.Content != null)
                {
                    DisplayedRawCheck = CurrentItem.Ticket.Content;
                    ReloadImage();
                }

                _modelHandled = false;
            }

            base.OnPropertyUpdated(args);
        }

        private static string ReplaceBarcode(string receipt)
        {
            // Each pattern is matched on the text as it stands before its loop; string.Replace
            // swaps every identical tag at once.
            var matches = System.Text.RegularExpressions.Regex.Matches(receipt, Constants.BARCODE);
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                string text = "<br><center><img src=\"" + GetBarcodeInBase64(match.Groups[1].Value) + "\" alt=\"barcode\"/></center>";
                receipt = receipt.Replace(match.Groups[0].Value, text);
            }

            var matchesC = System.Text.RegularExpressions.Regex.Matches(receipt, Constants.BARCODE_TYPE_C);
            foreach (System.Text.RegularExpressions.Match match in matchesC)
            {
                string text = "<br><center><img src=\"" + GetBarcodeInBase64(match.Groups[1].Value) + "\" alt=\"barcodeTypeC\"/></center>";
                receipt = receipt.Replace(match.Groups[0].Value, text);
            }

            var matchesQr = System.Text.RegularExpressions.Regex.Matches(receipt, Constants.QRCODE);
            foreach (System.Text.RegularExpressions.Match match in matchesQr)
            {
                // QR images are not wrapped in a center element, unlike both barcode kinds.
                string text = "<br><img src=\"" + GetQrCodeInBase64(match.Groups[1].Value) + "\" alt=\"qrcode\"/>";
                receipt = receipt.Replace(match.Groups[0].Value, text);
            }

            return receipt;
        }

        private static byte[] BitmapToBytes(Bitmap img)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                img.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private static Bitmap GetBarcode128(string text)
        {
            Bitmap bitMap = new Bitmap(Code128Rendering.MakeBarcodeImage(text, 2, false, 0.15f));
            // Text of 18 or more characters is turned upright and shrunk to 40%, for example
            // 500x60 becomes 60x500 and then 24x200; shorter text is scaled to two thirds, so
            // 300x60 becomes 200x40.
            if (text.Length >= 18)
            {
                bitMap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                return new Bitmap(bitMap, new Size((int)(bitMap.Width / 2.5), (int)(bitMap.Height / 2.5)));
            }
            else
                return new Bitmap(bitMap, new Size((int)(bitMap.Width / 1.5), (int)(bitMap.Height / 1.5)));
        }

        private static string GetBarcodeInBase64(string text)
        {
            return string.Format("data:image/png;base64, {0}", Convert.ToBase64String(BitmapToBytes(GetBarcode128(text))));
        }

        private static Bitmap GetQrCode(string text)
        {
            // AutoSize sizes the control to the code, up to 500x500; DrawToBitmap paints it at
            // that size, and the result is then halved, for example 400x400 becomes 200x200.
            QrCodeControl qrcode = new QrCodeControl
            {
                AutoSize = true,
                ErrorCorrectionLevel = ErrorCorrectionLevel.M,
                QuietZoneModules = QuietZoneModules.Two,
                Text = text,
                MaximumSize = new Size(500, 500)
            };

            Bitmap qrcodeBitmap = new Bitmap(qrcode.Size.Width, qrcode.Size.Height);
            qrcode.DrawToBitmap(qrcodeBitmap, new Rectangle(new Point(0, 0), qrcodeBitmap.Size));
            return new Bitmap(qrcodeBitmap, new Size((int)(qrcodeBitmap.Width / 2), (int)(qrcodeBitmap.Height / 2)));
        }

        private static string GetQrCodeInBase64(string text)
        {
            return string.Format("data:image/png;base64, {0}", Convert.ToBase64String(BitmapToBytes(GetQrCode(text))));
        }

        private void ReloadImage()
        {
			if (string.IsNullOrEmpty(DisplayedRawCheck))
			{
				return;
			}

			// Draws the stored HTML into a frame, which is encoded as PNG and decoded again to get
			// a BitmapImage.
			var frame = HtmlRender.RenderToImage(DisplayedRawCheck, ImageWidth, ImageHeight);
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(frame);
			using (var stream = new MemoryStream())
			{
				encoder.Save(stream);
				// Rewinding is needed because Save leaves the stream at its end; OnLoad decodes
				// the whole image at EndInit, so the stream can be disposed right after.
				stream.Seek(0, SeekOrigin.Begin);
				var img = new BitmapImage();
				img.BeginInit();
				img.CacheOption = BitmapCacheOption.OnLoad;
				img.StreamSource = stream;
				img.EndInit();
				ImageSource = img;
			}
        }

        private static string ConvertXmlToHtml(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            // Each element whose name starts with "font" becomes a p holding only its text, so its
            // attributes and child markup are dropped.
            var fonts = document.SelectNodes("//*[starts-with(name(), 'font')]");
            foreach (XmlNode font in fonts)
            {
                var newElement = document.CreateElement("p");
                newElement.InnerText = font.InnerText;
                font.ParentNode.ReplaceChild(newElement, font);
            }

            // The XML must hold an element whose name starts with "check"; its contents become the
            // body of a new html element that takes its place.
            var check = document.SelectSingleNode("//*[starts-with(name(), 'check')]");
            var body = document.CreateElement("body");
            body.InnerXml = check.InnerXml;
            var attr = document.CreateAttribute("style");
            attr.Value = "font-size: 13px";
            body.Attributes.Append(attr);
            var html = document.CreateElement("html");
            html.AppendChild(body);
            check.ParentNode.ReplaceChild(html, check);

            xml = document.InnerXml;
            // Removes the XML declaration so it does not appear in the HTML text; only this exact
            // declaration is matched.
            xml = xml.Replace("<?xml version=\"1.0\" encoding=\"windows-1251\"?>", string.Empty);
            xml = xml.Replace(Environment.NewLine, "<br>");
            // Replace makes one left-to-right pass, so two breaks become one but three become two.
            xml = xml.Replace("<br><br>", "<br>");
            // Runs on the serialized text so the regular expressions see the tags literally, and
            // after the newline replacement so the inserted base64 data is not altered by it.
            xml = ReplaceBarcode(xml);
            return xml;
        }

        private void Next()
        {
			// Reached only through NextCommand, whose can-execute predicate is CanNext.
			_currentPage++;
			TakeTickets();
        }

        private void Previous()
        {
			_currentPage--;
			TakeTickets();
        }

        private void TakeTickets()
        {
            var ticketItems = new List<TicketItem>();
            // Pages showing both Next and Previous hold 7 items, others 8. With 20 tickets: page 0
            // skips 0 and takes items 1-8; page 1 skips 1*7+1 = 8 and takes 9-15; page 2 skips
            // 2*(8-1)+1 = 15 and takes 16-20.
            var buttonsCount = _ticketsCount + (CanNext && CanPrevious ? -1 : 0);
            ticketItems.AddRange(TicketItmesList.Skip((_currentPage * (buttonsCount + (!CanNext ? -1 : 0))) + (_currentPage > 0 ? 1 : 0)).Take(buttonsCount));
            TicketItmes = ticketItems;

            // Picks the first item on the page with non-empty content, or null if none; the
            // assignment triggers rendering in OnPropertyUpdated.
            CurrentItem = TicketItmes.FirstOrDefault(x => !string.IsNullOrEmpty(x.Ticket.Content));
            NotifyButtons();
		}

        private void NotifyButtons()
        {
            // These are computed properties, so bound controls refresh only when told after paging
            // changes.
            NotifyPropertyChanged(nameof(IsMultiple));
            NotifyPropertyChanged(nameof(CanNext));
            NotifyPropertyChanged(nameof(CanPrevious));
        }

        private static class Constants
        {
            /// <summary>
            /// Non-greedy patterns whose group 1 is the encoded payload; '.' does not match a
            /// newline, but newlines are already turned into br before matching.
            /// </summary>
            public const string BARCODE = @"<barcode>(.*?)</barcode>";
            public const string BARCODE_TYPE_C = @"<barcodeTypeC>(.*?)</barcodeTypeC>";
            public const string QRCODE = @"<qrcode>(.*?)</qrcode>";
        }
    }

    public class TicketItem
    {
        /// <summary>
        /// 1-based position in the full ticket list, not within the page.
        /// </summary>
        public int Number { get; set; }

        public Ticket Ticket { get; set; }
    }
}
