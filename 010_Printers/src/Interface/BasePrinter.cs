/*
 * Drives a receipt printer through an IPrinterPort, leaving device commands, identification and
 * status checks to subclasses through the abstract members at the end. Connection comes first:
 * SearchComPrinter, SearchUsbPrinter or Open opens a port and keeps it only if Identify succeeds.
 * Text goes out either as re-encoded bytes or is drawn onto a growing shared bitmap (dummImage
 * with its Graphics g and the offsetX/offsetY pen), which PrintImage later sends as a raster or
 * column bit image and then clears. Status responses feed ProcessASB, whose Call*Event flags are
 * turned into events by CallEvents, either posted through asyncOperation or raised directly on the
 * WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Controls;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using log4net;
using Garvifen.BusinessObjects;
using Printers.PrinterTypes;
using SettingsConfig;
using SettingsConfig.Sections;
using Utilities;
using Brushes = System.Drawing.Brushes;
using Color = System.Drawing.Color;
using ColorMatrix = System.Drawing.Imaging.ColorMatrix;
using ErrorType = Interfaces.Printers.Enum.ErrorType;
using FontStyle = System.Drawing.FontStyle;
using Image = System.Drawing.Image;
using ImageAttributes = System.Drawing.Imaging.ImageAttributes;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace Printers.Interface
{
    public abstract class BasePrinter : IPrinter, INativePrinter, IBasePrinter, IPrinterInfo, IPrinterState, IPrinterEvents, IPrinterFont, IWindowsPrinter
    {
        private static readonly ILog _log = LogManager.GetLogger("BasePrinter");
        private AlignType alignType;
        private PrinterState printerState;
        private ErrorType errorType;

        /// <summary>
        /// Used by CallEvents and ProcessASB to post the onXxxCallback delegates while
        /// CallEventsAsync is true, so it and those callbacks must be assigned before any status is
        /// processed in that mode.
        /// </summary>
        public AsyncOperation asyncOperation;
        private bool callEventsAsync = true;
        private bool cuttAfterPrint = true;
        public SendOrPostCallback onCoverStateChangedCallback;
        public SendOrPostCallback onErrorCallback;
        public SendOrPostCallback onPaperFeedCallback;
        public SendOrPostCallback onPaperSensorStateChangedCallback;
        public SendOrPostCallback onPrinterStateChangedCallback;
        /// <summary>
        /// When null, SearchComPrinter tries every port from SerialPortManager; when set, only this
        /// port is tried.
        /// </summary>
        public string port;

        /// <summary>
        /// Resolved once at construction; PrintQrCode reads its QR error correction level from it.
        /// </summary>
        private readonly PrintersSettings _printersSettings =
            DependencyManager.Resolve<SettingsManager>().Settings.PrintersSettings;

        /// <summary>
        /// Size of the last drawn item; DrawString uses its height to move down a row when an item
        /// wraps.
        /// </summary>
        private SizeF _lastSize;
        /// <summary>
        /// Full dot width of the print line; margins are subtracted from it in maxWidth and images
        /// are resized to it before printing.
        /// </summary>
        private const int _maxWidth = 576;
        /// <summary>
        /// Row count of each slice sent by PrintRasterImage, so a tall image goes out as several
        /// raster commands.
        /// </summary>
        private const int _blockHeight = 1152;
        /// <summary>
        /// Horizontal pen position on dummImage; reset to 0 whenever Draw or DrawString starts a
        /// new row.
        /// </summary>
        private float offsetX;
        private DateTime _lastResponse = DateTime.MinValue;
        private DateTime _firstResponse = DateTime.MinValue;
        public object Locker = new object();
        public int notResponceMinutes = 10;

        /// <summary>
        /// Vertical pen position on dummImage, starting at 10 and set back to 10 by ClearImage.
        /// </summary>
        private int offsetY = 10;

        /// <summary>
        /// Canvas for text drawn as an image; a 1x1 bitmap means nothing has been drawn yet (see
        /// HasImage), and PrintImage with no argument prints it.
        /// </summary>
        protected Bitmap dummImage;
        /// <summary>
        /// Graphics bound to dummImage; NewImage disposes and replaces it each time the canvas
        /// grows.
        /// </summary>
        private Graphics g;
        private string _printerStateDesc;
        
        public IPrinterPort printer;
        /// <summary>
        /// Selects PrintRasterImage (true) or PrintBitImage (false) in PrintImage.
        /// </summary>
        protected bool PrintAsRasterImage = true;
        private int lastRowHeight = 0;

        /// <summary>
        /// Starts with a blank 1x1 canvas and OK cover and paper states, then subscribes to every
        /// FontSettings change so the matching virtual property, which a subclass may override to
        /// send commands, follows FontSettings.
        /// </summary>
        protected BasePrinter()
        {
            FontSettings = new FontSettings();
            PaperSensorState = PaperSensorState.Ok;
            CoverState = CoverState.Ok;
            dummImage = new Bitmap(1, 1);
            g = Graphics.FromImage(dummImage);
            g.Clear(Color.White);

            FontSettings.CharSizeChanged += (c, e) => { CharSize = FontSettings.CharSize; };
            FontSettings.BoldChanged += (c, e) => { Bold = FontSettings.Bold; };
            FontSettings.ItalicChanged += (c, e) => { Italic = FontSettings.Italic; };
            FontSettings.UnderlineChanged += (c, e) => { Underline = FontSettings.Underline; };
            FontSettings.CharSpacingChanged += (c, e) => { CharSpacing = FontSettings.CharSpacing; };
            FontSettings.AlignTypeChanged += (c, e) => { AlignType = FontSettings.AlignType; };
            FontSettings.FontChanged += (c, e) => { Font = FontSettings.Font; };
            FontSettings.RotationChanged += (c, e) => { Rotation = FontSettings.Rotation; };
            FontSettings.InvertingChanged += (c, e) => { Inverting = FontSettings.Inverting; };
            FontSettings.SmoothingChanged += (c, e) => { Smoothing = FontSettings.Smoothing; };
            // Set through the property rather than FontSettings, so the starting size of 16 does
            // not raise CharSizeChanged.
            CharSize = 16;
        }

        public FontSettings FontSettings { get; set; }

        public virtual void PrintBarcodeTypeC(string text)
        {
            PrintBarcode(text);
        }

        public bool CheckStatus { get; set; }

        public abstract string Name { get; }
        public abstract string ErrorTypeDescription { get; }
        public int NotResponceMinutes
        {
            get { return notResponceMinutes; }
            set { notResponceMinutes = value; }
        }


        public event EventHandler PrinterStateChanged;

        public event EventHandler CoverStateChanged;

        public event EventHandler PaperSensorStateChanged;

        public event EventHandler PaperFeed;

        public event EventHandler Error;

        public bool CuttAfterPrint
        {
            get { return cuttAfterPrint; }
            set { cuttAfterPrint = value; }
        }


        public bool CallEventsAsync
        {
            get { return callEventsAsync; }
            set { callEventsAsync = value; }
        }

        public bool CallPrinterStateChangedEvent { get; set; }
        public bool CallErrorEvent { get; set; }
        public bool CallCoverStateChangedEvent { get; set; }
        public bool CallPaperFeedEvent { get; set; }
        public bool CallPaperSensorStateChangedEvent { get; set; }

        public static List<int> PrinterBoundRates { get; set; }

        public Encoding DefaultEncoding { get; set; }
        public bool UseCommands { get; set; }
        public Encoding Encoding { get; set; }

        public virtual bool Bold { get; set; }
        public virtual bool Italic { get; set; }

        public virtual bool Underline { get; set; }

        public bool Barcode
        {
            get { return FontSettings.Barcode; }
            set { FontSettings.Barcode = value; }
        }

        public virtual int CharSpacing { get; set; }

        public virtual bool Rotation { get; set; }

        public virtual bool Inverting { get; set; }

        public bool Smoothing { get; set; }

        public static bool UseOnlySelfBoudRates { get; set; }

        public virtual AlignType AlignType
        {
            get { return alignType; }
            set { alignType = value; }
        }

        public virtual int Font { get; set; }

        public virtual int CharSize { get; set; }

        public string ROMVersionID { get; set; }
        public string FirmwareVersion { get; set; }
        public string ManufacturerName { get; set; }
        public string SerialNumber { get; set; }
        public virtual byte ModelID { get; set; }
        public string ModelName { get; set; }

        /// <summary>
        /// A value assigned through the setter wins; otherwise the text is derived from the states
        /// in a fixed priority: ready, then (only in the Error state) open cover, paper near its
        /// end, then the cutter, recovery, unrecoverable and recoverable error flags. Anything
        /// else, including Disconnect or an error with no matching flag, gives the unknown text.
        /// </summary>
        public string PrinterStateDesc
        {
            get
            {
                if (string.IsNullOrEmpty(_printerStateDesc))
                {
                    if (PrinterState.Ready == PrinterState)
                        return "Принтер готовий до друку";
                    if (PrinterState.Error == PrinterState)
                    {
                        if (CoverState == CoverState.Open)
                            return "Кришка принтера відкрита";

                        // PaperSensorState and ErrorType are tested as bit flags, so any
                        // combination containing the flag matches.
                        if ((PaperSensorState & PaperSensorState.Near) > 0)
                            return "Закінчилась бумага";
                        if (ErrorType != ErrorType.None)
                        {
                            if ((ErrorType & ErrorType.AutomaticCutterError) > 0)
                                return "Помилка подаючого пристрою";
                            if ((ErrorType & ErrorType.RecoveryError) > 0)
                                return "Помилка леза";
                            if ((ErrorType & ErrorType.HardErrorUnrecoverable) > 0)
                                return "Непоправна апаратна помилка";
                            if ((ErrorType & ErrorType.HardErrorRecoverable) > 0)
                                return "Поправна апаратна помилка";
                        }
                    }
                    return "Невiдомо";
                }
                return _printerStateDesc;
            }
            set { _printerStateDesc = value; }
        }

        public ErrorType ErrorType
        {
            get { return errorType; }
            set { errorType = value; }
        }

        public bool IsPaperFeed { get; set; }
        public bool QrCode { get; set; }
        public abstract string PortName { get; set; }
        public abstract int BaudRate { get; set; }
        public abstract int ReadWriteTimeout { get; set; }
        public abstract bool IsOpen { get; }

        public bool PrinterTextAsImage { get; set; }

        public string BarcodeType { get; set; }

        public virtual PrinterState PrinterState
        {
            get { return printerState; }
            set { printerState = value; }
        }

        public virtual PaperSensorState PaperSensorState { get; set; }

        public virtual CoverState CoverState { get; set; }

        private DateTime FirstResponse
        {
            get { return _firstResponse; }
            set { _firstResponse = value; }
        }

        public virtual DateTime LastResponse
        {
            get { return _lastResponse; }
            set { _lastResponse = value; }
        }

        /// <summary>
        /// Time between the first status response ever received and the latest one, both recorded
        /// in ProcessASB.
        /// </summary>
        TimeSpan WorkingTime
        {
            get { return LastResponse - FirstResponse; }
        }

        public virtual bool NeedSendState { get; set; }

        private int NotWorking { get; set; }
        protected int SpamCount { get; set; }

        public int PrinterMarginLeft { get; set; }
        public int PrinterMarginRight { get; set; }

        int IPrinterFont.TopPadding { get; set; }
        int IPrinterFont.BottomPadding { get; set; }


        /// <summary>
        /// Printable width in dots after both margins. Example: margins of 5 and 5 give (int)39.37
        /// = 39 each, so 576 - 39 - 39 = 498.
        /// </summary>
        protected int maxWidth
        {
            get
            {
                return (_maxWidth - _defautOffsetX - _offsetMarginRight);
            }
        }

        /// <summary>
        /// Left margin converted to dots by truncating the product, so a margin of 1 gives 7.
        /// </summary>
        protected virtual int _defautOffsetX
        {
            get
            {
                return (int)(this.PrinterMarginLeft * 7.874015748031496);
            }
        }

        protected virtual int _offsetMarginRight
        {
            get
            {
                return (int)(this.PrinterMarginRight * 7.874015748031496);
            }
        }

        /// <summary>
        /// True only after DrawString has grown the canvas past its initial 1x1 size.
        /// </summary>
        protected bool HasImage
        {
            get
            {
                return dummImage.Size.Height > 1 && dummImage.Size.Width > 1;
            }
        }

        /// <summary>
        /// Renders the QR code control to a bitmap of its auto-sized dimensions, then centres it
        /// within maxWidth and prints it through PrintImage.
        /// </summary>
        public virtual void PrintQrCode(string text)
        {
            var qrcodecontrol = new QrCodeControl();
            qrcodecontrol.AutoSize = true;
            qrcodecontrol.Text = text;
            qrcodecontrol.ErrorCorrectionLevel = _printersSettings.QrErrorCorrectionLevel;
            var newImage = new Bitmap(qrcodecontrol.Size.Width, qrcodecontrol.Size.Height);
            qrcodecontrol.DrawToBitmap(newImage, new Rectangle(new Point(0, 0), newImage.Size));
            PrintImage(CenterPicture(newImage));
        }

        /// <summary>
        /// An image as wide as maxWidth or wider is returned as a copy; a narrower one gets a white
        /// left strip of half the spare width. Example: maxWidth 498 and a 200-pixel image give a
        /// 149-pixel margin and a 349-pixel result. The caller owns the returned bitmap.
        /// </summary>
        public Bitmap CenterPicture(Image image)
        {
           var _maxWidthLocal = maxWidth;
            if (image.Width >= _maxWidthLocal)
                return new Bitmap(image);
            var marginLeftLocal = (_maxWidthLocal - image.Width) / 2;
            var imageMargin = new Bitmap(marginLeftLocal, image.Height);
            var result = new Bitmap(image.Width + marginLeftLocal, image.Height);
            using (var graphic = Graphics.FromImage(result))
            {
                graphic.CompositingQuality = CompositingQuality.HighSpeed;
                graphic.Clear(Color.White);
                graphic.DrawImage(imageMargin, new Point(0, imageMargin.Height));
                graphic.DrawImage(image, new Point(marginLeftLocal, 0));
            }
            imageMargin.Dispose();
            return result;
        }

        /// <summary>
        /// Returns a copy unchanged when both margins are 0 or when image plus left margin exceeds
        /// 576; otherwise pads with white on each side that has a nonzero margin. Example: a
        /// 576-wide image with margin 39 exceeds the limit and is copied as is.
        /// </summary>
        public Bitmap AddMarginToPicture(Image image, int marginLeft, int marginRight)
        {
            if (image.Width + marginLeft > _maxWidth || (marginLeft == 0 && marginRight == 0))
                return new Bitmap(image);
            var imageMarginLeft = marginLeft > 0 ? new Bitmap(marginLeft, image.Height) : null;
            var imageMarginRight = marginRight > 0 ? new Bitmap(marginRight, image.Height) : null;            
            var result = new Bitmap(image.Width + marginLeft +  marginRight, image.Height);
            using (var graphic = Graphics.FromImage(result))
            {
                graphic.CompositingQuality = CompositingQuality.HighSpeed;
                graphic.Clear(Color.White);
                if (imageMarginLeft != null)
                    graphic.DrawImage(imageMarginLeft, new Point(0, imageMarginLeft.Height));
                graphic.DrawImage(image, new Point(marginLeft, 0));
                if (imageMarginRight != null)
                    graphic.DrawImage(imageMarginRight, new Point(image.Width + marginLeft, imageMarginRight.Height));
            }
            imageMarginLeft?.Dispose();
            imageMarginRight?.Dispose();
            return result;
        }

        /// <summary>
        /// Identify runs here only when OpenPort returns false, and the port is closed when
        /// Identify then also fails.
        /// </summary>
        public virtual void Open()
        {
            if (!printer.OpenPort())
            {
                if (!Identify())
                    printer.ClosePort();
            }
        }

        /// <summary>
        ///     Получить зарегистрированные COM порты
        /// </summary>
        private static List<string> GetAvailableComPorts(bool useOnlySavedPorts = false)
        {
            var result = new List<string>();
            if (!useOnlySavedPorts)
                result.AddRange(SerialPortManager.AvaliablePorts);
            return result;
        }

        /// <summary>
        /// Starts from the static PrinterBoundRates. If UseOnlySelfBoudRates is false, or that list
        /// is empty, 9600 is added when missing and then every BaudRate enum value not already
        /// listed, highest first. Example: saved list {38400} with enum values 9600, 19200 and
        /// 115200 gives 38400, 9600, 115200, 19200.
        /// </summary>
        private static List<int> GetBundRates()
        {
            List<int> result = new List<int>();

            result.AddRange(PrinterBoundRates);
            if (!UseOnlySelfBoudRates || result.Count == 0)
            {
                var availableBoundRates = Enum.GetValues(typeof (BaudRate)).Cast<int>().ToList();

                if (!result.Exists(o => o == 9600)) result.Add(9600);
                result.AddRange(availableBoundRates.Except(result).OrderByDescending(i => i).ToList());
            }
            return result;
        }

        /// <summary>
        ///     Подключиться к принтеру через COM порт
        /// </summary>
        public bool SearchComPrinter()
        {
            printer = new COMPrinter();
            List<string> comPorts;
            if (port == null)
                comPorts = GetAvailableComPorts();
            else
            {
                comPorts = new List<string>();
                comPorts.Add(port);
            }

            var boundRates = GetBundRates();
            // A port that SerialPortManager refuses to reserve is skipped entirely.
            foreach (var name in comPorts)
            {
                if (SerialPortManager.ReservePort(name))
                {
                    foreach (var rate in boundRates)
                    {
                        ((COMPrinter) printer).BaudRate = rate;
                        printer.PortName = name;
                        if (printer.OpenPort())
                        {
                            if (Identify())
                            {
                                return true;
                            }
                        }
                        printer.ClosePort();
                    }                    
                    SerialPortManager.ReleasePort(name);
                }
            }
            return false;
        }

        /// <summary>
        ///     Подключиться к принтеру через USB порт
        /// </summary>
        public bool SearchUsbPrinter(int vendorId, int productId, bool readFromPort = true)
        {
            try
            {
                printer = new USBPrinter();
                ((USBPrinter) printer).VendorID = vendorId;
                ((USBPrinter) printer).ProductID = productId;
                if (!printer.OpenPort()) return false;
                // Drains bytes already waiting on the port by reading 255-byte chunks until a read
                // returns fewer, so Identify starts from a clean stream.
                if (readFromPort)
                {
                    var response = new byte[255];
                    while (printer.ReadResponse(response, 0, response.Length) == response.Length)
                    {
                    }
                }
                return Identify();
            }
            catch (Exception)
            {
                printer.ClosePort();
            }
            return false;
        }

        /// <summary>
        /// Splits on CRLF and sends each line as its own command, followed by LF; empty lines send
        /// only LF. Each line is converted from UTF-16 to the Encoding property before sending.
        /// Example: "A\r\n\r\nB" with lineFeed true sends A, LF, LF, B, LF.
        /// </summary>
        public virtual void PrintText(string text, bool lineFeed)
        {
            // The Replace call runs before encoding, so this letter is sent in the form of its
            // replacement.
            text = text.Replace("і", "i");
            var initEncoding = Encoding.Unicode;
            var index = 0;
            int lIndex;
            while ((lIndex = text.IndexOf("\r\n", index, StringComparison.Ordinal)) != -1)
            {
                var line = text.Substring(index, lIndex - index);
                index = lIndex + 2;
                if (line != string.Empty)
                {
                    var bytes = initEncoding.GetBytes(line);
                    var convertedBytes = System.Text.Encoding.Convert(initEncoding, Encoding, bytes);
                    printer.SendCommand(convertedBytes);
                }
                printer.SendCommand(PrinterCommands.LF);
            }
            var str = text.Substring(index, text.Length - index);
            if (str != string.Empty)
            {
                var bytes = initEncoding.GetBytes(str);
                var convertedBytes = System.Text.Encoding.Convert(initEncoding, Encoding, bytes);
                printer.SendCommand(convertedBytes);
            }
            if (lineFeed)
                printer.SendCommand(PrinterCommands.LF);
        }

        public void PrintTextAsImage(string printText, bool lineFeed)
        {
            if (printText.Contains(Environment.NewLine))
            {
                IEnumerable<string> strings = printText.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                // More than two parts means at least two breaks. Each part becomes its own row,
                // as do both parts of one break with text on either side, as in "A\r\nB".
                if (strings.Count() > 2 || strings.All(o => !string.IsNullOrEmpty(o)))
                {
                    foreach (var str in strings)
                    {
                        Draw(str, true);
                        g.Flush();
                    }
                }
                else
                {
                    // One break with an empty part, as in "Total\r\n", gives "Total" and "". Only
                    // the first non-empty part is drawn, followed by a new row.
                    Draw(strings.FirstOrDefault(o => !string.IsNullOrEmpty(o)), true);
                    return;
                }                
            }
            else
            {
                // Without a line break the text is drawn with newLine false, so offsetX advances
                // and the next call continues on the same row.
                Draw(printText.Substring(0, printText.Length));
            }
        }

        /// <summary>
        /// Draws one item at the pen and moves the pen: with newLine it goes down by the item
        /// height and back to x = 0, otherwise right by the item width.
        /// </summary>
        void Draw(string item, bool newLine = false)
        {
            var itemSize = DrawString(item);
            _lastSize = itemSize;
            if (newLine)
            {
                offsetY += (int)itemSize.Height;
                offsetX = 0;
                return;
            }
            offsetX += (int)itemSize.Width;
        }

        /// <summary>
        /// Uses 0x7c as the default separator.
        /// </summary>
        public virtual List<byte[]> SplitCommand(IEnumerable<byte> response)
        {
            return SplitCommand(response, 0x7c);
        }

        /// <summary>
        /// Collects bytes between separators; each separator closes one chunk, so "a|b|" gives two
        /// chunks, and bytes after the last separator are not returned.
        /// </summary>
        public List<byte[]> SplitCommand(IEnumerable<byte> response, byte splitter)
        {
            var result = new List<byte[]>();
            var tempList = new List<byte>();
            foreach (var res in response)
            {
                if (res == splitter)
                {
                    result.Add(tempList.ToArray());
                    tempList.Clear();
                }
                else
                {
                    tempList.Add(res);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads one response framed by 0x2a bytes on both sides.
        /// </summary>
        public virtual byte[] GetResponse()
        {
            return GetResponse(0x2a, null, false);
        }

        /// <summary>
        /// Reads up to 8 bytes per call and recurses until the closing splitter. Bytes before the
        /// opening splitter are ignored; once it is seen, every byte is kept until the next
        /// splitter ends the response. Example: reads "xx*AB" then "C*" return {A, B, C}.
        /// </summary>
        private byte[] GetResponse(byte splitter, List<byte> bytes, bool comandStarted)
        {
            var buffer = new byte[8];
            bytes = bytes ?? new List<byte>();
            var read = printer.ReadResponse(buffer, 0, buffer.Length);
            if (read > 0)
            {
                foreach (var b in buffer.Take(read))
                {
                    if (b == splitter)
                    {
                        if (comandStarted) return bytes.ToArray();
                        comandStarted = true;
                    }
                    else if (comandStarted) bytes.Add(b);
                }
            }
            // Returns null when a read brings nothing, or when nothing has been collected and no
            // opening splitter has arrived.
            if (read <= 0 || (!comandStarted && bytes.Count == 0)) return null;
            return GetResponse(splitter, bytes, true);
        }

        /// <summary>
        /// Measures the item against the width left on the current row. A height over twice the
        /// font height while offsetX &gt; 0 means it does not fit beside the previous item, so it
        /// moves to a fresh row and is measured again at full width. The canvas is then grown to
        /// hold the new bottom and the text is drawn from the pen.
        /// </summary>
        private SizeF DrawString(string item)
        {
            // An empty item is replaced by a space so it still measures a full line height and
            // produces a blank row.
            item = string.IsNullOrEmpty(item) ? " " : item;
            var calcItemSize = CalcSize(item, TextFont, Format);
            if (calcItemSize.Height > TextFont.Height * 2 && offsetX > 0)
            {
                offsetY += (int)_lastSize.Height;
                offsetX = 0;
                calcItemSize = CalcSize(item, TextFont, Format);
                item = item.TrimStart();
            }
            g = NewImage(g, new Size(maxWidth, offsetY + calcItemSize.Height));
            var itemSize = new SizeF(maxWidth - offsetX, calcItemSize.Height);
            var rectangle = new RectangleF(new PointF(offsetX, offsetY), itemSize);
            g.DrawString(
                item,
                TextFont, Brushes.Black, rectangle, Format);
            // For wrapped text the extra lines are added to offsetY here and only one line height
            // is returned, so Draw's own step finishes the last line. Example: font height 19 and
            // measured 57 add 38 here and return 19.
            if (calcItemSize.Height/TextFont.Height > 1)
            {
                offsetY += calcItemSize.Height - TextFont.Height;
                calcItemSize.Height = TextFont.Height;
            }
            return new SizeF(calcItemSize.Width, calcItemSize.Height);
        }

        /// <summary>
        /// Creates a larger white bitmap, copies the former contents to its top-left corner and
        /// disposes the old bitmap and Graphics, so earlier text is kept while the canvas grows.
        /// The caller must use the returned Graphics.
        /// </summary>
        private Graphics NewImage(Graphics graphics, Size size)
        {
            var former = dummImage;
            graphics.Dispose();
            dummImage = new Bitmap(size.Width, size.Height);
            graphics = Graphics.FromImage(dummImage);
            graphics.Clear(Color.White);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            graphics.DrawImageUnscaled(former, new Point(0, 0));
            former.Dispose();
            return graphics;
        }

        /// <summary>
        /// Builds a new Arial font of CharSize points on every access, with the style taken from
        /// Bold, Underline and Italic.
        /// </summary>
        private System.Drawing.Font TextFont
        {
            get
            {
                var textFont = new System.Drawing.Font("Arial", CharSize,GraphicsUnit.Point);
                if (Bold) textFont = new System.Drawing.Font(textFont, FontStyle.Bold);
                if (Underline) textFont = new System.Drawing.Font(textFont, FontStyle.Underline);
                if (Italic) textFont = new System.Drawing.Font(textFont, FontStyle.Italic);
                if (!Bold && !Underline && !Italic) textFont = new System.Drawing.Font(textFont, FontStyle.Regular);
                return textFont;
            }
        }

        /// <summary>
        /// Word trimming plus alignment from AlignType; any other AlignType value keeps the default
        /// StringFormat alignment.
        /// </summary>
        private StringFormat Format
        {
            get
            {
                var result = new StringFormat
                {
                    Trimming = StringTrimming.Word
                };
                switch (AlignType)
                {
                    case AlignType.Center:
                        result.Alignment = StringAlignment.Center;
                        break;
                    case AlignType.Right:
                        result.Alignment = StringAlignment.Far;
                        break;
                    case AlignType.Left:
                        result.Alignment = StringAlignment.Near;
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// The layout width is clamped to at least 1 so a pen at or past the right edge can still
        /// be measured. Height is rounded up and width truncated.
        /// </summary>
        private Size CalcSize(string item, System.Drawing.Font font, StringFormat format)
        {
            var width = maxWidth - offsetX > 0 ? maxWidth - offsetX : 1;
            var size = g.MeasureString(item, font, (int) width, format);
            return new Size((int) size.Width, (int) Math.Ceiling(size.Height));
        }

        public virtual void PrintImage(Bitmap image = null)
        {
            if (PrintAsRasterImage) PrintRasterImage(image);
            else PrintBitImage(image);
        }

        /// <summary>
        /// Rounds both dimensions up to a multiple of i. Example: 570 x 100 with i = 8 gives 576 x
        /// 104.
        /// </summary>
        protected Point GetImageSize(Bitmap image, int i)
        {
            var x = Round(image.Width, i);
            var y = Round(image.Height, i);
            return new Point(x, y);
        }

        int Round(int number, int round)
        {
            if (number % round > 0)
                number = ((number / round) + 1) * round;
            return number;
        }

        /// <summary>
        /// Returns the eight bits of the byte, least significant first.
        /// </summary>
        public List<int> GetBits(byte asb)
        {
            return new List<int> { asb & 1, (asb & 2) >> 1, (asb & 4) >> 2, (asb & 8) >> 3,
                                  (asb & 16) >> 4, (asb & 32) >> 5, (asb & 64) >> 6, (asb & 128) >> 7 };
        }

        /// <summary>
        /// Acts only in the Ready state; a null image prints the text canvas. The image is resized
        /// to 576 dots, padded with margins, turned to gray, encoded as ESC * mode 33 bands and
        /// followed by a feed command, then the canvas is cleared. A PrinterException reopens the
        /// printer through Reinit and is rethrown.
        /// </summary>
        public virtual void PrintBitImage(Bitmap image)
        {
            try
            {
                if (PrinterState == Interfaces.Printers.Enum.PrinterState.Ready)
                {
                    if (image == null)
                    {
                        image = dummImage;
                    }
                    image = this.AddMarginToPicture(ImageHelper.ResizeBitmap(image, _maxWidth), _defautOffsetX, _offsetMarginRight);
                    var monochrome = ConvertToMonochrome(image);
                    var imageBit = GetImageData(monochrome, 33);
                    printer.SendCommand(imageBit);
                    printer.SendCommand(new byte[] { 0x1b, 0x64, 0x00 });
                    ClearImage();
                }
            }
            catch (PrinterException)
            {
                Reinit();
                throw;
            }
        }

        /// <summary>
        /// Draws through a color matrix that sets each of R, G and B to 0.3R + 0.59G + 0.11B,
        /// keeping alpha, so later code can test the red channel alone.
        /// </summary>
        private Bitmap ConvertToMonochrome(Bitmap originalBitmap)
        {
            Bitmap bitmap = new Bitmap(originalBitmap.Width, originalBitmap.Height);
            using (Graphics newGraphics = Graphics.FromImage(bitmap))
            {
                ColorMatrix newColorMatrix = new ColorMatrix(new float[][]{new float[]{0.3f,0.3f,0.3f,0f,0f},new float[]{0.59f,0.59f,0.59f,0f,0f },new float[]{0.11f,0.11f,0.11f,0f,0f },new float[]{0f,0f,0f,1f,0f},new float[]{0f,0f,0f,0f,1f} });
                ImageAttributes attributes = new ImageAttributes();
                attributes.SetColorMatrix(newColorMatrix);
                newGraphics.DrawImage(originalBitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height), 0, 0, originalBitmap.Width, originalBitmap.Height, GraphicsUnit.Pixel, attributes);
            }
            return bitmap;
        }

        /// <summary>
        /// Modes 0 and 1 use 8-dot bands, others 24. Each band starts with ESC * m nL nH (576 gives
        /// nL 64, nH 2) and sends bitDepth/8 bytes per column, top pixel in the high bit, with a
        /// pixel dark when R &lt; 128. Rows past the bottom stay 0: height 50 in mode 33 gives
        /// bands at 0, 24 and 48, the last holding two real rows.
        /// </summary>
        private byte[] GetImageData(Bitmap bitmap, int m = 33)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                int width = bitmap.Width;
                int height = bitmap.Height;
                ms.Write(new byte[] { 0x1B, 0x33, 0x00 }, 0, 3); // Set line feed to 0 

                var bitDepth = m == 0 || m == 1 ? 8 : 24;
                for (int y = 0; y < height; y += bitDepth)
                {
                    ms.Write(new byte[] { 0x1B, 0x2A, (byte)m, (byte)(width & 0xFF), (byte)(width >> 8) }, 0, 5);

                    for (int x = 0; x < width; x++)
                    {
                        for (int i = 0; i < bitDepth / 8; i++)
                        {
                            byte b = 0;
                            for (int j = 0; j < 8; j++)
                            {
                                int pixelY = y + i * 8 + j;
                                if (pixelY < height)
                                {
                                    if (bitmap.GetPixel(x, pixelY).R < 128)
                                        b |= (byte)(1 << (7 - j));
                                }
                            }
                            ms.WriteByte(b);
                        }
                    }
                    // Line feed 
                    ms.Write(new byte[] { 0x1B, 0x64, 0x00 }, 0, 3);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        ///     Печать графических данных
        /// </summary>
        public virtual void PrintRasterImage(Bitmap image = null)
        {
            try
            {
                if (PrinterState == Interfaces.Printers.Enum.PrinterState.Ready)
                {
                    if (image == null)
                    {
                        image = dummImage;
                    }
                    image = this.AddMarginToPicture(ImageHelper.ResizeBitmap(image, _maxWidth), _defautOffsetX, _offsetMarginRight);
                    var bitmaps = ImageHelper.SliceImage(image, _blockHeight);
                    printer.SendCommand(new byte[] { 27, 51, 0 });
                    foreach (var bitmap in bitmaps)
                    {
                        this.PrintRaterImageIntenal(bitmap);
                    }
                    printer.SendCommand(new byte[] { 0x1b, 0x64, 0x00 });
                    ClearImage();
                }
            }
            catch (PrinterException)
            {
                Reinit();
                throw;
            }
        }

        /// <summary>
        /// Pads the block to multiples of 8 and sends the GS v 0 header with the packed pixel data,
        /// then waits 1.3 ms per row so the printer can take in the block before the next one; a
        /// 1152-row block waits 1497 ms.
        /// </summary>
        private void PrintRaterImageIntenal(Bitmap bitmap)
        {
            var imageSize = GetImageSize(bitmap, 8);
            var data = ImageToArray(bitmap, 8);
            var aL = (imageSize.X / 8);
            var aLU = aL > 255 ? (byte)aL : (byte)(aL % 255);
            var aLD = aL > 255 ? (byte)(aL / 255) : (byte)0;
            var bU = imageSize.Y > 255 ? (byte)(imageSize.Y) : (byte)(imageSize.Y % 255);
            var bD = imageSize.Y > 255 ? (byte)(imageSize.Y / 255) : (byte)0;
            printer.SendCommand(new byte[] { 29, 118, 48, 48, aLU, aLD, bU, bD },
                data);

            Thread.Sleep((int)(bitmap.Height * 1.3));
        }

        /// <summary>
        /// Has an effect only when PrinterTextAsImage is set: the canvas goes back to 1x1 and
        /// offsetY to 10, so the next drawn text starts a fresh image.
        /// </summary>
        protected void ClearImage()
        {
            if (PrinterTextAsImage)
            {
                g.Clear(Color.White);
                dummImage = new Bitmap(1, 1);
                offsetY = 10;
            }
        }

        /// <summary>
        /// Packs the pixels row by row into bytes, most significant bit first, a pixel being dark
        /// when its weighted luminance is below 0x7F. The loop counts cells of the size padded by
        /// GetImageSize, and cells past the real pixel count stay 0.
        /// </summary>
        protected byte[] ImageToArray(Bitmap image,
                                    int i)
        {
            var imageX = image.Width;
            var imageY = image.Height;
            var x = GetImageSize(image, i);
            var mapX = x.X;
            var mapY = x.Y;
            var result = new List<byte>();
            var j = 0;
            var k = 0;
            byte asb = 0;
            for (var c = 0; c < (mapX * mapY);)
            {
                for (byte d = 0; d < 8; d++)
                {
                    if (c < (imageX * imageY))
                    {
                        var pixel = image.GetPixel(j, k);
                        if (((pixel.R * .3) + (pixel.G * .59) + (pixel.B * .11)) < 0X7F)
                        {
                            asb |= (byte)(1 << (7 - d));
                        }
                    }
                    j++;
                    if (j >= imageX)
                    {
                        k++;
                        d += (byte)(mapX - imageX);
                        j = 0;
                    }
                    c++;
                }
                result.Add(asb);
                asb = 0;
            }
            return result.ToArray();
        }

        /// <summary>
        /// Records the first response time. Each status arriving within NotResponceMinutes of the
        /// previous one while a state change is flagged raises SpamCount; otherwise it resets to 0.
        /// After more than 10 such in a row, events are suppressed and a single Disconnect state is
        /// reported. Otherwise pending events are raised and the response time is updated.
        /// </summary>
        public virtual void ProcessASB(byte[] asb = null, int? bytesRead = null)
        {
            if (FirstResponse == DateTime.MinValue)
                FirstResponse = DateTime.Now;
            bool needReset = (DateTime.Now - LastResponse).TotalMinutes < NotResponceMinutes;
            if (needReset && CallPrinterStateChangedEvent)
                SpamCount++;
            else
                SpamCount = 0;

            // NeedSendState is cleared when this Disconnect is reported, so it is sent once until
            // a normal response sets the flag again.
            if (needReset && SpamCount > 10)
            {
                if (NeedSendState == true)
                {
                    NeedSendState = false;
                    PrinterState = PrinterState.Disconnect;
                    if (CallEventsAsync)
                        asyncOperation.Post(onPrinterStateChangedCallback, null);
                    else
                        OnPrinterStateChanged();
                }
                return;
            }

            CallEvents();
            LastResponse = DateTime.Now;
            NeedSendState = true;
        }

        /// <summary>
        /// Runs only while a report is pending and the interval built from NotResponceMinutes has
        /// passed since LastResponse; the flag is cleared first, and the state becomes Disconnect
        /// unless the subclass's CheckPrinter returns true.
        /// </summary>
        public void CheckPrinterStatus()
        {
            if (NeedSendState && LastResponse + TimeSpan.FromSeconds(NotResponceMinutes) <= DateTime.Now)
            {
                NeedSendState = false;
                if (CheckPrinter()) return;
                RefreshPrinterState(Interfaces.Printers.Enum.PrinterState.Disconnect);
            }
        }
        

        /// <summary>
        /// Raises the state event only on a real change, so repeating the same state does nothing.
        /// </summary>
        public virtual void RefreshPrinterState(PrinterState state)
        {
            if (PrinterState != state)
            {
                PrinterState = state;
                OnPrinterStateChanged();
            }
        }

        /// <summary>
        /// Writes the state and error backing fields directly, so an override of the PrinterState
        /// setter does not run for this reset.
        /// </summary>
        public void SetDefaultPrinterStates()
        {
            printerState = PrinterState.Disconnect;
            errorType = ErrorType.None;
            PaperSensorState = PaperSensorState.Ok;
            CoverState = CoverState.Ok;
            IsPaperFeed = false;
        }

        /// <summary>
        /// Goes through the virtual setters so subclass overrides apply each value; CharSize is not
        /// reset here.
        /// </summary>
        public void SetDefaultPrintParams()
        {
            Encoding = DefaultEncoding;
            Bold = false;
            Italic = false;
            Underline = false;
            CharSpacing = 0;
            AlignType = AlignType.Left;
            Font = 0;
            Rotation = false;
            Inverting = false;
            Smoothing = false;
        }

        /// <summary>
        /// Each flagged event is either posted through asyncOperation or raised at once, depending
        /// on CallEventsAsync. All flags are cleared afterwards, so each set flag produces exactly
        /// one event.
        /// </summary>
        public void CallEvents()
        {
            if (CallPrinterStateChangedEvent)
            {
                if (CallEventsAsync)
                    asyncOperation.Post(onPrinterStateChangedCallback, null);
                else
                    OnPrinterStateChanged();
            }
            if (CallErrorEvent)
            {
                if (CallEventsAsync)
                    asyncOperation.Post(onErrorCallback, null);
                else
                    OnError();
            }
            if (CallCoverStateChangedEvent)
            {
                if (CallEventsAsync)
                    asyncOperation.Post(onCoverStateChangedCallback, null);
                else
                    OnCoverStateChanged();
            }
            if (CallPaperFeedEvent)
            {
                if (CallEventsAsync)
                    asyncOperation.Post(onPaperFeedCallback, null);
                else
                    OnPaperFeed();
            }
            if (CallPaperSensorStateChangedEvent)
            {
                if (CallEventsAsync)
                    asyncOperation.Post(onPaperSensorStateChangedCallback, null);
                else
                    OnPaperSensorStateChanged();
            }


            CallPrinterStateChangedEvent = false;
            CallErrorEvent = false;
            CallCoverStateChangedEvent = false;
            CallPaperFeedEvent = false;
            CallPaperSensorStateChangedEvent = false;
        }

        /// <summary>
        /// Closes, reopens and reinitialises the port; any exception is logged and not rethrown, so
        /// callers continue with whatever state remains.
        /// </summary>
        public void Reinit()
        {
            try
            {
                _log.Error("Реініціалізація принтера...");
                Close();
                Open();
                Init();
            }

            catch (Exception ex)
            {
                _log.Error("Помилка при реініціалізації принтера.", ex);
            }
        }

        /// <summary>
        /// Handlers run through the WPF dispatcher, so nothing is raised when no Application
        /// exists. On entering Ready, Init is also queued on the dispatcher after the event.
        /// </summary>
        public void OnPrinterStateChanged()
        {
            if (PrinterStateChanged != null && Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    PrinterStateChanged(this, EventArgs.Empty);

                }));
            if (PrinterState == PrinterState.Ready && Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke(new Action(() => Init()));
        }
        public void OnCoverStateChanged()
        {
            if (CoverStateChanged != null && Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CoverStateChanged(this, EventArgs.Empty);
                }));
        }
        public void OnPaperSensorStateChanged()
        {
            if (PaperSensorStateChanged != null && Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    PaperSensorStateChanged(this, EventArgs.Empty);
                }));
        }
        public void OnPaperFeed()
        {
            if (PaperFeed != null && Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    PaperFeed(this, EventArgs.Empty);
                }));
        }
        public void OnError()
        {
            if (Error != null && Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Error(this, EventArgs.Empty);
                }));
        }

        /// <summary>
        /// Match the SendOrPostCallback shape of the onXxxCallback fields; the argument is ignored.
        /// </summary>
        public void OnPrinterStateChangedCallback(object arg)
        {
            OnPrinterStateChanged();
        }

        public void OnCoverStateChangedCallback(object arg)
        {
            OnCoverStateChanged();
        }

        public void OnPaperSensorStateChangedCallback(object arg)
        {
            OnPaperSensorStateChanged();
        }

        public void OnPaperFeedCallback(object arg)
        {
            OnPaperFeed();
        }

        public void OnErrorCallback(object arg)
        {
            OnError();
        }


        /// <summary>
        /// Device-specific operations: Identify decides whether a port is kept in Open and the
        /// search methods, Init is queued on Ready and run by Reinit, and CheckPrinter decides in
        /// CheckPrinterStatus whether the printer counts as still connected.
        /// </summary>
        public abstract void Close();
        public abstract void Init();
        public abstract bool Identify();
        public abstract void ResetPrintParams();
        public abstract void PrintBarcode(string text);
        public abstract void FullCuttingPaper();
        public abstract bool CheckPrinter();

    }
}
