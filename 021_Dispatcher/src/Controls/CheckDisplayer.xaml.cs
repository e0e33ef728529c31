/*
 * Shows payment receipts as rendered images, with a paged, numbered list of the payments and
 * next/previous commands. Assigning Payments numbers every payment, works out the page count and
 * fills PaymentsItmes with the current page's slice. Selecting CurrentItem converts that payment's
 * receipt XML to HTML, renders it to a bitmap of ImageWidth by ImageHeight and publishes it
 * through ImageSource. First and last pages hold up to eight items and middle pages seven.
 * Property changes arrive through OnPropertyUpdated, which guards against re-entry while it
 * changes CurrentItem itself.
 */
using Dispatcher.Controls.Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.MessageBoxes;
using Garvifen.BusinessObjects.Payments;
using TheArtOfDev.HtmlRenderer.WPF;
using Utilities;
using System.Xml;

namespace Dispatcher.Controls
{
    public class CheckDisplayer : BaseControl
    {
        /// <summary>
        /// Page capacity; the paging formulas below and in SetActive and TakePayments all derive
        /// from this value, so they must change together.
        /// </summary>
        private int _receiptsCount = 8;
        private String _displayedRawCheck;
        private BitmapImage _imageSource;
        /// <summary>
        /// Number of pages, not items per page; zero when everything fits on one page.
        /// </summary>
        private int _pageSize = 0;
        /// <summary>
        /// Zero-based index of the page shown in PaymentsItmes.
        /// </summary>
        private int _currentPage = 0;

        /// <summary>
        /// Re-entry guard for OnPropertyUpdated, which sets CurrentItem itself while handling a
        /// CurrentItem change.
        /// </summary>
        private bool _modelHandled = false;

        public static readonly DependencyProperty NextCommandProperty =
            DependencyProperty.Register("NextCommand", typeof(ICommand), typeof(CheckDisplayer), new PropertyMetadata(null, PropertyChangedCallback)
            );
        public static readonly DependencyProperty PreviousCommandProperty =
            DependencyProperty.Register("PreviousCommand", typeof(ICommand), typeof(CheckDisplayer), new PropertyMetadata(null, PropertyChangedCallback)
            );
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(int), typeof(CheckDisplayer), new PropertyMetadata(0, PropertyChangedCallback)
            );
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(int), typeof(CheckDisplayer), new PropertyMetadata(0, PropertyChangedCallback)
            );
        public static readonly DependencyProperty PaymentsProperty =
            DependencyProperty.Register("Payments", typeof(IEnumerable<Payment>), typeof(CheckDisplayer), new PropertyMetadata(null, PropertyChangedCallback)
            );
        public static readonly DependencyProperty PaymentsItmesProperty =
            DependencyProperty.Register("PaymentsItmes", typeof(IEnumerable<PaymentItem>), typeof(CheckDisplayer), new PropertyMetadata(null, PropertyChangedCallback)
            );
        public static readonly DependencyProperty CurrentItemProperty =
            DependencyProperty.Register("CurrentItem", typeof(PaymentItem), typeof(CheckDisplayer), new PropertyMetadata(null, PropertyChangedCallback)
            );

        public ICommand NextCommand
        {
            get { return (ICommand)GetValue(NextCommandProperty); }
            set { SetValue(NextCommandProperty, value); }
        }
        public ICommand PreviousCommand
        {
            get { return (ICommand)GetValue(PreviousCommandProperty); }
            set { SetValue(PreviousCommandProperty, value); }
        }
        public CheckDisplayer()
        {
            // The predicates read the paging state, so NotifyButtons has to run after each page
            // change for bound buttons to refresh their enabled state.
            NextCommand = new RelayCommand(o => Next(), x => CanNext);
            PreviousCommand = new RelayCommand(o => Previous(), x => CanPrevious);
        }
        static CheckDisplayer()
        {
            // Makes WPF look up the default style keyed to this type instead of the base
            // control's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckDisplayer), new FrameworkPropertyMetadata(typeof(CheckDisplayer)));
        }
        public int ImageWidth
        {
            get
            {

                return (int)GetValue(ImageWidthProperty);
            }
            set
            {

                SetValue(ImageWidthProperty, value);
            }
        }
        public int ImageHeight
        {
            get
            {

                return (int)GetValue(ImageHeightProperty);
            }
            set
            {

                SetValue(ImageHeightProperty, value);
            }
        }
        public IEnumerable<Payment> Payments
        {
            get
            {
                return (IEnumerable<Payment>)GetValue(PaymentsProperty);
            }
            set
            {
                SetValue(PaymentsProperty, value);
                // Numbers start at 1; SetActive relies on this when it maps a number to a page.
                int p = 1;
                var list = new List<PaymentItem>();
                foreach (var v in value ?? Enumerable.Empty<Payment>())
                {
                    list.Add(new PaymentItem { Number = p, Payment = v });

                    p++;
                }
                PaymentsItmesList = list;

                // Counts pages with a full first page, seven-item middle pages and a full last
                // page. E.g. 10 items: (10 - 8 - 1) / 7 + 1 + 1 = 2; 16 items: 2; 30 items: (30 -
                // 16 - 1) / 7 + 1 + 2 = 4; 8 or fewer items: 0.
                _pageSize = list.Count > _receiptsCount
                    ? (list.Count / (double)_receiptsCount == 2
                        ? 2
                        : (((list.Count - (_receiptsCount * (list.Count <= _receiptsCount * 2 ? 1 : 2))) - 1) / (_receiptsCount - 1)) + 1 + (list.Count <= _receiptsCount * 2 ? 1 : 2)
                        )
                    : 0;
                _currentPage = 0;


                TakePayments();

            }
        }
        public IEnumerable<PaymentItem> PaymentsItmes
        {
            get
            {
                return (IEnumerable<PaymentItem>)GetValue(PaymentsItmesProperty);
            }
            set
            {
                SetValue(PaymentsItmesProperty, value);
            }
        }
        /// <summary>
        /// Every numbered item across all pages; PaymentsItmes holds only the current page.
        /// </summary>
        public IEnumerable<PaymentItem> PaymentsItmesList { get; set; }
        public PaymentItem CurrentItem
        {
            get
            {
                return (PaymentItem)GetValue(CurrentItemProperty);
            }
            set
            {
                SetValue(CurrentItemProperty, value);
            }
        }

        public bool IsMultiple
        {
            // True only when there are at least two payments.
            get { return (Payments?.Any() == true) && Payments.Count() > 1; }
        }
        public bool CanNext
        {
            // With _pageSize 0 this is 0 < -1, so single-page lists never enable Next.
            get { return _currentPage < _pageSize - 1; }
        }
        public bool CanPrevious
        {
            get { return _currentPage > 0; }
        }
        public BitmapImage ImageSource
        {
            get { return _imageSource; }
            set
            {
                if (Equals(_imageSource, value))
                {
                    return;
                }

                _imageSource = value;
                NotifyPropertyChanged("ImageSource");
            }
        }
        public string DisplayedRawCheck
        {
            get { return _displayedRawCheck; }
            set
            {
                if (_displayedRawCheck == value)
                {
                    return;
                }
                // On a conversion failure the previous HTML is kept, the error is logged and
                // shown, and the change is still announced.
                try
                {
                    _displayedRawCheck = ConvertXmlToHtml(value);
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                    UIDispatcher.ShowTextMessageBox(1912, 30, true);
                }

                NotifyPropertyChanged("DisplayedRawCheck");
            }
        }

        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            if (args.Property.Name == "Payments")
            {
                // Values set through bindings bypass the CLR setter, so it is re-entered here to
                // rebuild numbering and paging.
                Payments = args.NewValue as IEnumerable<Payment>;
                CurrentItem = PaymentsItmes.FirstOrDefault(x => !string.IsNullOrEmpty(x.Payment.Receipt));
                NotifyButtons();
            }

            // While _modelHandled is true, CurrentItem changes made inside this block are ignored,
            // which stops the revert below from recursing.
            if (args.Property.Name == "CurrentItem" && !_modelHandled)
            {
                _modelHandled = true;
                if (CurrentItem != null && CurrentItem.Payment != null)
                {
                    // Only a null receipt takes this path; an empty string goes to the conversion,
                    // where loading the XML fails and the error box is shown.
                    if (CurrentItem.Payment.Receipt == null)
                    {
                        // Reports the payment without a parent, or the first payment when every
                        // payment has one.
                        UIDispatcher.ShowMessageBox(new MessageBoxUnableToPrintReceipt(Payments.FirstOrDefault(p => p.ParentPayID == null)?.PayID ?? Payments.First().PayID)
                                                        , 30, true, false, true);
                        // Reassigns the same page list through null so bound views re-read it and
                        // drop the rejected selection.
                        RefreshPayments();
                        CurrentItem = args.OldValue as PaymentItem;
                        _modelHandled = false;
                        return;
                    }
                    else
                    {
                        DisplayedRawCheck = CurrentItem.Payment.Receipt;
                        ReloadImage();
                    }
                }
                _modelHandled = false;
            }
            base.OnPropertyUpdated(args);
        }
        public void SetActive(long payId)
        {
            var item = PaymentsItmesList.FirstOrDefault(x => x.Payment.PayID == payId);
            if (string.IsNullOrEmpty(item?.Payment?.Receipt)) return;
            // Inverts the paging layout: numbers 1 to 8 are page 0, and later ones step by seven,
            // capped at the last page. E.g. number 16 with three pages: (16 - 8 - 1) / 7 + 1 = 2.
            var page = item.Number <= _receiptsCount
                ? 0
                : Math.Min((item.Number - _receiptsCount - 1) / (_receiptsCount - 1) + 1, _pageSize - 1);
            if (page != _currentPage)
            {
                _currentPage = page;
                // Loading the page selects the given item directly instead of the page's first
                // item that has a receipt.
                TakePayments(item);
                return;
            }
            CurrentItem = item;
        }
        private static void ReplaceBarcode(XmlDocument xmlDoc)
        {
            // Element names are matched exactly; each match becomes a centred image inside a div.
            var barcodeList = xmlDoc.SelectNodes("//barcode | //barcodeTypeC | //qrcode");

            if (barcodeList == null)
            {
                return;
            }

            foreach (XmlNode barcodeNode in barcodeList)
            {
                var barcodeText = barcodeNode.InnerText.Trim();
                // QR codes are made with argument 6; every other match gets a Code 128 barcode
                // with argument 2.
                var barcodeImgUri = (barcodeNode.Name == "qrcode")
                    ? ImageHelper.GetQrCodeDataUri(barcodeText, 6)
                    : ImageHelper.GetBarcode128DataUri(barcodeText, 2);

                var img = xmlDoc.CreateElement("img");
                img.SetAttribute("src", barcodeImgUri);
                img.SetAttribute("style", "max-width:100%");

                var div = xmlDoc.CreateElement("div");
                div.SetAttribute("style", "text-align: center;");

                div.AppendChild(img);

                barcodeNode.ParentNode?.ReplaceChild(div, barcodeNode);
            }
        }
        private void ReloadImage()
        {
            if (string.IsNullOrEmpty(DisplayedRawCheck))
            {
                return;
            }
            // The HTML is rendered at ImageWidth by ImageHeight, encoded to PNG in memory and
            // decoded into a BitmapImage.
            var img = HtmlRender.RenderToImage(DisplayedRawCheck, ImageWidth, ImageHeight);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(img);
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Seek(0, SeekOrigin.Begin);
                var imageSource = new BitmapImage();
                {
                    imageSource.BeginInit();
                    // OnLoad reads the whole stream during EndInit, so the image stays usable
                    // after the using block disposes the stream.
                    imageSource.CacheOption = BitmapCacheOption.OnLoad;
                    imageSource.StreamSource = stream;
                    imageSource.EndInit();
                }
                ImageSource = imageSource;
            }
        }
        private static String ConvertXmlToHtml(string xml)
        {
            var xmlDoc = new XmlDocument();
            // Without a resolver, no external DTDs or entities are fetched while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);
            // replace fontX tags with <p> tags  
            var nodesList = xmlDoc.SelectNodes("//*[starts-with(name(), 'font')]");
            foreach (XmlNode node in nodesList)
            {
                var p = xmlDoc.CreateElement("p");
                // Only the text is kept, so any child markup inside a font element, barcode
                // elements included, is flattened before ReplaceBarcode runs.
                p.InnerText = node.InnerText;

                node.ParentNode.ReplaceChild(p, node);
            }

            ReplaceBarcode(xmlDoc);

            // The first element whose name starts with "check" becomes the HTML body; if none
            // exists, checkNode is null and the exception reaches the DisplayedRawCheck setter.
            var checkNode = xmlDoc.SelectSingleNode("//*[starts-with(name(), 'check')]");
            var body = xmlDoc.CreateElement("body");
            body.InnerXml = checkNode.InnerXml;
            var attr = xmlDoc.CreateAttribute("style");
            attr.Value = "font-size: 13px";
            body.Attributes.Append(attr);

            var html = xmlDoc.CreateElement("html");
            html.AppendChild(body);

            checkNode.ParentNode.ReplaceChild(html, checkNode);
            xml = xmlDoc.InnerXml;

            // Only a declaration written exactly in this form is removed.
            xml = xml.Replace("<?xml version=\"1.0\" encoding=\"windows-1251\"?>", String.Empty);
            xml = xml.Replace(Environment.NewLine, "<br>");
            // A single pass collapses pairs, so three breaks in a row still leave two.
            xml = xml.Replace("<br><br>", "<br>");

            return xml;
        }

        private void TakePayments(PaymentItem currItem = null)
        {
            var paymentItems = new List<PaymentItem>();
            // Middle pages show seven items, while first and last pages show eight.
            var count = (_receiptsCount + (CanNext && CanPrevious ? -1 : 0));

            // E.g. with three pages: page 0 skips 0 and takes 8; page 1 skips 1 * 7 + 1 = 8 and
            // takes 7; page 2 skips 2 * 7 + 1 = 15 and takes 8.
            paymentItems.AddRange(
            PaymentsItmesList.Skip(_currentPage * (count + (CanNext == false ? -1 : 0)) + (_currentPage > 0 ? 1 : 0))
                .Take(count)
            );
            PaymentsItmes = paymentItems;
            // Without a requested item, the first item on the page that has a non-empty receipt is
            // selected, or null if none has one.
            CurrentItem = currItem ?? PaymentsItmes.FirstOrDefault(x => !string.IsNullOrEmpty(x.Payment.Receipt));
            NotifyButtons();
        }
        private void RefreshPayments()
        {
            var value = PaymentsItmes;
            PaymentsItmes = null;
            PaymentsItmes = value;
        }
        private void Next()
        {
            _currentPage++;
            TakePayments();
        }
        private void Previous()
        {
            _currentPage--;
            TakePayments();
        }
        /// <summary>
        /// The getters are computed, so their change has to be announced by hand after paging
        /// changes.
        /// </summary>
        private void NotifyButtons()
        {
            NotifyPropertyChanged("IsMultiple");
            NotifyPropertyChanged("CanNext");
            NotifyPropertyChanged("CanPrevious");
        }

    }
}
