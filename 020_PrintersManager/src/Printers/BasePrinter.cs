using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Threading;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using log4net;

namespace PrintersManager.Printers
{
    /// <summary>
    /// State, events and print parameters shared by the printers that PrinterFactory creates.
    /// Events flagged by the Call*Event properties are raised by CallEvents, on the calling thread.
    /// </summary>
    public abstract class BasePrinter : IPrinter
    {
        protected static readonly ILog Log = LogManager.GetLogger("PrintersManager");
        /// <summary>
        /// 576 dots is the full width CenterPicture fits images into, before the subclass offsets.
        /// </summary>
        private const int _maxWidth = 576;
        private Encoding _encoding;

        protected BasePrinter()
        {
            FontSettings = new FontSettings();
            // DefaultEncoding is also what Encoding returns until one is set, and what
            // SetDefaultPrintParams restores.
            DefaultEncoding = Encoding.GetEncoding(1251);
            ExitEvent = new ManualResetEvent(false);
            // Cutting after print is on unless a subclass or caller turns it off.
            CuttAfterPrint = true;
        }

        #region info and state

        /// <summary>
        /// The runtime class name, so each subclass reports its own name.
        /// </summary>
        public virtual string Name => GetType().Name;
        public string FirmwareVersion { get; set; }
        public string ManufacturerName { get; set; }
        public string SerialNumber { get; set; }
        public string ModelName { get; set; }

        public PrinterState PrinterState { get; set; }
        public ErrorType ErrorType { get; set; }
        public PaperSensorState PaperSensorState { get; set; }
        public CoverState CoverState { get; set; }
        public string PrinterStateDesc { get; set; }
        public virtual string ErrorTypeDescription => ErrorType.ToString();
        public bool CheckStatus { get; set; }

        /// <summary>
        /// Records the state; subclasses read the device first and flag the events to raise.
        /// </summary>
        public virtual void RefreshPrinterState(PrinterState state)
        {
            PrinterState = state;
        }

        public void SetDefaultPrinterStates()
        {
            PrinterState = PrinterState.Disconnect;
            ErrorType = ErrorType.None;
            PaperSensorState = PaperSensorState.None;
            CoverState = CoverState.Norm;
        }

        #endregion

        #region events

        public event EventHandler PrinterStateChanged;
        public event EventHandler CoverStateChanged;
        public event EventHandler PaperSensorStateChanged;
        public event EventHandler PaperFeed;
        public event EventHandler Error;

        public bool CallPrinterStateChangedEvent { get; set; }
        public bool CallCoverStateChangedEvent { get; set; }
        public bool CallPaperSensorStateChangedEvent { get; set; }
        public bool CallPaperFeedEvent { get; set; }
        public bool CallErrorEvent { get; set; }

        /// <summary>
        /// Raises each flagged event once and clears the flags.
        /// </summary>
        public void CallEvents()
        {
            // The handlers are collected and the flags cleared before any handler runs. Raise
            // order is state, error, cover, paper feed, paper sensor. A handler subscribed during
            // the loop is not called this time.
            var raise = new List<EventHandler>();
            if (CallPrinterStateChangedEvent) raise.Add(PrinterStateChanged);
            if (CallErrorEvent) raise.Add(Error);
            if (CallCoverStateChangedEvent) raise.Add(CoverStateChanged);
            if (CallPaperFeedEvent) raise.Add(PaperFeed);
            if (CallPaperSensorStateChangedEvent) raise.Add(PaperSensorStateChanged);
            // A handler that sets a flag again leaves it for the next CallEvents call.
            CallPrinterStateChangedEvent = CallErrorEvent = CallCoverStateChangedEvent = CallPaperFeedEvent = CallPaperSensorStateChangedEvent = false;
            foreach (var handler in raise)
            {
                // A flagged event with no subscribers is skipped.
                handler?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region print parameters

        public FontSettings FontSettings { get; set; }
        public Encoding DefaultEncoding { get; set; }

        /// <summary>
        /// The default encoding until one is set.
        /// </summary>
        public Encoding Encoding
        {
            // Setting null falls back to DefaultEncoding again.
            get { return _encoding ?? DefaultEncoding; }
            set { _encoding = value; }
        }

        public int TopPadding { get; set; }
        public int BottomPadding { get; set; }
        public bool UseCommands { get; set; }
        public bool PrinterTextAsImage { get; set; }
        public bool CuttAfterPrint { get; set; }
        public string BarcodeType { get; set; }
        public int PrinterMarginLeft { get; set; }
        public int PrinterMarginRight { get; set; }

        public virtual byte[] CuttCommand => PrinterCommands.ESC_i;

        protected virtual int _defautOffsetX => 0;
        protected virtual int _offsetMarginRight => 0;

        public virtual void ResetPrintParams()
        {
            SetDefaultPrintParams();
        }

        public void SetDefaultPrintParams()
        {
            // Copies the current default into _encoding, so a later change of DefaultEncoding
            // won't follow. Setting null would follow it.
            Encoding = DefaultEncoding;
            FontSettings.Bold = false;
            FontSettings.Italic = false;
            FontSettings.Underline = false;
            FontSettings.CharSpacing = 0;
            FontSettings.AlignType = AlignType.Left;
            FontSettings.Font = 0;
        }

        #endregion

        #region device

        /// <summary>
        /// The port of a printer driven by commands; null for spooler printers.
        /// </summary>
        public IPrinterPort Printer { get; set; }
        public TimeSpan StatusCheckTimeOut { get; set; }
        public ManualResetEvent ExitEvent { get; set; }
        public Thread StatusCodeThread { get; set; }

        public abstract bool IsOpen { get; }
        public abstract string PortName { get; set; }

        /// <summary>
        /// The port the printer is looked for on: PortName under the name the subclasses use.
        /// </summary>
        public string Port
        {
            // Port and PortName are the same value.
            get { return PortName; }
            set { PortName = value; }
        }

        public abstract void Open();
        public abstract void Init();
        public abstract bool Identify();
        public abstract void StatusThreadProc();
        protected abstract bool ReadStatus(byte[] asb);

        /// <summary>
        /// Close only disposes here, so a subclass's Dispose also defines what Close does.
        /// </summary>
        public virtual void Close()
        {
            Dispose();
        }

        public virtual void Dispose()
        {
        }

        #endregion

        #region printing

        public abstract void PrintText(string text, bool lineFeed);
        public abstract void PrintBarcode(string text);
        public abstract void PrintQrCode(string text);
        public abstract void FullCuttingPaper();
        protected abstract void BottomPaddingFeedPaper();
        protected abstract void TopPaddingFeedPaper();

        /// <summary>
        /// Falls back to the plain barcode unless a subclass overrides it.
        /// </summary>
        public virtual void PrintBarcodeTypeC(string text)
        {
            PrintBarcode(text);
        }

        /// <summary>
        /// Both image paths fall back to the raster block unless a subclass overrides them.
        /// </summary>
        public virtual void PrintImage(Bitmap image)
        {
            PrintRasterImage(image);
        }

        protected virtual void PrintBitImage(Bitmap image)
        {
            PrintRasterImage(image);
        }

        /// <summary>
        /// Sends the image to Printer as a GS v 0 raster block, one bit a dot, dark dots set.
        /// </summary>
        protected virtual void PrintRasterImage(Bitmap image = null)
        {
            // A spooler printer (no port) or a null image sends nothing.
            if (Printer == null || image == null)
                return;
            // Each row is rounded up to whole bytes: 10 pixels take 2 bytes, and the last 6 bits
            // stay 0.
            var widthBytes = (image.Width + 7) / 8;
            var data = new byte[widthBytes * image.Height];
            for (var y = 0; y < image.Height; y++)
            {
                for (var x = 0; x < image.Width; x++)
                {
                    var pixel = image.GetPixel(x, y);
                    // A pixel prints only when it is more than half opaque and its weighted
                    // brightness is under 127. Pure red (255, 0, 0) gives 76.5 and prints;
                    // transparent pixels never print. The leftmost pixel of a byte is its top bit:
                    // x = 9 sets 0x40 in byte 1.
                    if (pixel.A > 127 && pixel.R * .3 + pixel.G * .59 + pixel.B * .11 < 127)
                        data[y * widthBytes + x / 8] |= (byte)(0x80 >> (x % 8));
                }
            }
            // GS v 0 in mode 0, then the width in bytes and the height in dots, each low byte
            // first. A 384 × 100 image sends 48, 0, 100, 0, then 4800 data bytes.
            Printer.SendCommand(new byte[] { 29, 118, 48, 0, (byte)(widthBytes & 0xFF), (byte)(widthBytes >> 8), (byte)(image.Height & 0xFF), (byte)(image.Height >> 8) }, data);
        }

        /// <summary>
        /// Adds a white left margin of half the free width; images as wide as the paper are copied.
        /// </summary>
        public Bitmap CenterPicture(Image image)
        {
            // The usable width is 576 minus the subclass's left offset and right margin.
            var maxWidth = _maxWidth - _defautOffsetX - _offsetMarginRight;
            if (image.Width >= maxWidth)
                return new Bitmap(image);
            // Only the left side is padded. With a usable width of 576, a 376-wide image gets a
            // margin of 100, and the result is 476 wide.
            var marginLeft = (maxWidth - image.Width) / 2;
            var result = new Bitmap(image.Width + marginLeft, image.Height);
            using (var graphic = Graphics.FromImage(result))
            {
                graphic.CompositingQuality = CompositingQuality.HighSpeed;
                // White, so the margin prints no dots in the raster block.
                graphic.Clear(Color.White);
                graphic.DrawImage(image, new Point(marginLeft, 0));
            }
            return result;
        }

        #endregion
    }
}
