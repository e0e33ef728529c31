/*
 * Drives a printer installed in Windows, found by its queue name through InstalledPrinter, either
 * by sending raw command bytes when UseCommands is set or by sending strings and images through
 * the base WinPrinter. Init resets print parameters and starts one STA background thread. Every
 * three seconds until exitEvent is set, that thread resets the pending new* fields, calls Open to
 * query the installed printer again, maps the reported ErrorState to printer, cover, paper and
 * error states, and raises change events. The events run directly or are posted through the
 * AsyncOperation captured at construction. Open therefore serves as both the first connection and
 * the periodic status probe. Close and Dispose stop the thread before closing the base printer and
 * clearing identity fields.
 */
using System;
using System.Text;
using Printers.PrinterTypes;
using Printers.Other;
using Interfaces.Printers;
using System.Drawing;
using WinPrinter = Printers.PrinterTypes.WinPrinter;
using System.Drawing.Printing;
using System.Threading;
using Interfaces.Printers.Enum;
using System.ComponentModel;
using System.Printing;
using System.Linq;

namespace Printers.Printers.WindowsPrinter
{
    public class WindowsPrinter : WinPrinter, IDisposable
    {
        public bool IsWindowsPrinter { get => true; }

        public override sealed string PrinterName { get; set; }

        public override string PortName { get; set; }

        /// <summary>
        /// Seeds the pending new* fields from the current base states, so the first status pass
        /// compares like with like.
        /// </summary>
        public WindowsPrinter(string printerName = "Generic / Text Only")
        {
            newPaperSensorState = PaperSensorState.Ready;

            this.newPrinterState = this.PrinterState;
            this.newCoverState = this.CoverState;
            this.newErrorType = this.ErrorType;
            this.newErrorState = this.errorState;

            this.printerIsDetected = false;

            this.callErrorEvent = false;
            this.callCoverStateChangedEvent = false;
            this.callPrinterStateChangedEvent = false;
            this.callPaperSensorStateChangedEvent = false;

            this.PrinterName = printerName;
            // Both the active and the default encoding become code page 1251; ResetPrintParams
            // applies Encoding again through SendPrintParams.
            this.Encoding = this.DefaultEncoding = Encoding.GetEncoding(1251);

            exitEvent = new ManualResetEvent(false);
            // oneCheckingEvent starts signalled, so the first wait on it passes at once.
            oneCheckingEvent = new AutoResetEvent(true);
            checkedEvent = new ManualResetEvent(false);

            // AsyncOperationManager.CreateOperation captures the SynchronizationContext of the
            // constructing thread, so events posted from the status thread run on that context;
            // construct on the thread that should receive events.
            this.asyncOperation = AsyncOperationManager.CreateOperation(null);
            // The callbacks are cached as delegates once, so each Post in StatusThreadProc reuses
            // them.
            this.onPrinterStateChangedCallback = this.OnPrinterStateChangedCallback;
            this.onCoverStateChangedCallback = this.OnCoverStateChangedCallback;
            this.onPaperSensorStateChangedCallback = this.OnPaperSensorStateChangedCallback;
            this.onErrorCallback = this.OnErrorCallback;
            this.onPaperFeedCallback = this.OnPaperFeedCallback;
        }

        public override string Name
        {
            get
            {
                return "WindowsPrinter";
            }
        }

        /// <summary>
        /// Maps errorCode to text: 0x01 and 0x02 have fixed messages and any other value gives an
        /// empty string, which is what Dispose produces by resetting errorCode to 0.
        /// </summary>
        public override string ErrorTypeDescription
        {
            get
            {
                var s = string.Empty;

                switch (this.errorCode)
                {
                    case 0x01:
                        s = " Temperature: Head too hot to prin";
                        break;
                    case 0x02:
                        s = "Rx error";
                        break;
                }

                return s;
            }
        }

        /// <summary>
        /// Writes only the pending new* fields and the port and model names; StatusThreadProc
        /// commits the pending values. There are three outcomes: the printer is found and usable,
        /// it is found but offline or already in Error, or it is missing from the installed list.
        /// </summary>
        public override void Open()
        {
            var printer = InstalledPrinter.GetList(this.PrinterName);

            if (printer != null)
            {
                this.printerIsDetected = true;
                // StatusThreadProc seeds newPrinterState from the current PrinterState, so a
                // printer already in Error keeps taking this branch. Recovery then comes from the
                // switch in StatusThreadProc when printer.ErrorState reports PrinterOK or
                // PrinterPaused.
                if (this.newPrinterState == PrinterState.Error || printer.IsOffline)
                {
                    this.newPrinterState = PrinterState.Error;
                    this.newErrorType = ErrorType.UnrecoverableError;
                    this.newErrorState = printer.IsOffline ? ErrorState.PrinterOffline : printer.ErrorState;
                    // Logs only on the transition into Error, so an error that persists across
                    // passes is logged once.
                    if (this.PrinterState != this.newPrinterState)
                        log.ErrorFormat("Принтер перешел в состояние [{0}] - [{1}] - [{2}]",
                            printer.PrinterStatus, printer.ExtendedPrinterStatus, printer.PrinterState);
                }
                else
                {
                    // The base device is opened once; later polling passes only refresh the state
                    // and the port and driver names.
                    if (!this.IsOpen)
                        base.Open();

                    this.newPrinterState = PrinterState.Ready;
                    this.PortName = printer.PortName;
                    this.ModelName = printer.DriverName;
                }
            }
            else
            {
                // The printer vanished from the installed list. If the base device is already
                // open, no exception is thrown and printerIsDetected stays false, so the status
                // loop marks Error. exitEvent is left as a usable unsignalled handle, recreated if
                // its handle was closed.
                if (base.IsOpen)
                {
                    if (!this.exitEvent.SafeWaitHandle.IsClosed)
                    {
                        exitEvent.Reset();
                    }
                    else
                    {
                        exitEvent = new ManualResetEvent(false);
                    }
                }
                else
                {
                    // On first connection with no such printer, the model name is cleared and
                    // PortNotOpen is thrown. Inside the status loop this throw is swallowed, and
                    // that pass skips all state processing.
                    this.ModelName = string.Empty;
                    throw new PrinterException(StatusCode.PortNotOpen);
                }
            }
        }

        /// <summary>
        /// Close has no logic of its own; the whole shutdown sequence is in Dispose.
        /// </summary>
        public override void Close()
        {
            this.Dispose();
        }

        /// <summary>
        /// Starts the status thread only when none exists; Dispose sets the field to null, so Init
        /// after Close starts a fresh one.
        /// </summary>
        public override void Init()
        {
            this.ResetPrintParams();
            if (this.statusCodeThread == null)
            {
                this.statusCodeThread = new Thread(StatusThreadProc)
                {
                    Name = "WindowsPrinter"
                };
                this.statusCodeThread.SetApartmentState(ApartmentState.STA);
                this.statusCodeThread.Start();
            }
        }

        /// <summary>
        /// Defaults are set first and then pushed through the property setters by SendPrintParams.
        /// </summary>
        public override void ResetPrintParams()
        {
            this.SetDefaultPrintParams();
            this.SendPrintParams();
        }

        /// <summary>
        /// Replaces "³" with "i" and tabs with three spaces. In command mode the whole text is
        /// converted from UTF-16 to the current Encoding and sent as bytes, and lineFeed is not
        /// used. Otherwise the text is split on CRLF; for example "A\r\n\r\nB" with lineFeed true
        /// sends "A", NewLine, NewLine, "B", NewLine.
        /// </summary>
        public override void PrintText(string text, bool lineFeed)
        {
            text = text.Replace("³", "i");
            text = text.Replace("\t", "   ");

            int start = 0;
            int end = 0;
            string s = string.Empty;

            if (this.UseCommands)
            {
                var encoding = Encoding.Unicode;
                byte[] array = null;
                byte[] array1 = encoding.GetBytes(text);
                var convertedText = System.Text.Encoding.Convert(encoding, this.Encoding, array1);
                this.SendCommand(convertedText);
            }
            else
            {
                // Only "\r\n" splits lines; a lone "\n" stays inside a segment. Empty segments
                // send just the newline, and Bold is passed as 1 or 0.
                while ((end = text.IndexOf("\r\n", start)) != -1)
                {
                    s = text.Substring(start, end - start);
                    start = end + 2;
                    if (s != string.Empty)
                    {
                        this.SendString(s, this.Bold ? 1 : 0);
                    }

                    this.SendString(Environment.NewLine);
                }

                s = text.Substring(start, text.Length - start);
                if (s != string.Empty)
                {
                    this.SendString(s, this.Bold ? 1 : 0);
                }

                if (lineFeed)
                {
                    this.SendString(Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Without commands, a null image is ignored and the image is resized against the 576 limit
        /// before SendImage. With commands, nothing happens while printer is null; otherwise the
        /// base method handles it, null image included.
        /// </summary>
        public override void PrintBitImage(Bitmap image)
        {
            if (!this.UseCommands)
            {
                if (image == null)
                    return;

                image = Utilities.ImageHelper.ResizeBitmap(image, _maxWidth);
                this.SendImage(image);
            }
            else
            {
                if (this.printer == null)
                    return;

                base.PrintBitImage(image);
            }
        }

        /// <summary>
        /// Follows the same two paths as PrintBitImage, delegating to the base raster method in
        /// command mode.
        /// </summary>
        public override void PrintRasterImage(Bitmap image = null)
        {
            if (!this.UseCommands)
            {
                if (image == null)
                    return;

                image = Utilities.ImageHelper.ResizeBitmap(image, _maxWidth);
                this.SendImage(image);
            }
            else
            {
                if (this.printer == null)
                    return;

                base.PrintRasterImage(image);
            }
        }

        /// <summary>
        /// Does nothing unless the printer is Ready. In command mode the payload is a length byte
        /// followed by the ASCII bytes, so "123" becomes {3, '1', '2', '3'}. Without commands a
        /// barcode is drawn only when PrinterTextAsImage is set; otherwise nothing is printed.
        /// </summary>
        public override void PrintBarcode(string text)
        {
            if (this.PrinterState != PrinterState.Ready) return;

            if (this.UseCommands)
            {
                var array = System.Text.Encoding.ASCII.GetBytes(text);
                byte[] data = new byte[array.Length + 1];
                int i = 1;
                foreach (var b in array)
                {
                    data[i] = b;
                    i++;
                }
                // The length is cast to a byte, so text longer than 255 characters wraps; 300
                // characters give 44. ASCII encoding turns non-ASCII characters into '?'.
                data[0] = (byte)(data.Length - 1);
                //len + code
                base.SendCommand(new byte[] { 0x1b, 0x6b, 0x48 }, data);
            }
            else
            {
                if (this.PrinterTextAsImage)
                {
                    // The scale follows the content. Up to 18 characters made only of digits and
                    // uppercase letters, such as "AB12", use 0.4. Other text up to 18 characters,
                    // such as "ab12", uses 0.35. Anything longer uses 0.15. An empty string
                    // satisfies All and takes the 0.4 path.
                    if (text.All(c => Char.IsDigit(c) || Char.IsUpper(c)) && (text.Length <= 18))
                    {
                        PrintImage(Utilities.GenCode128.Code128Rendering.GetBarcode128AsImage(
                        text,
                        true, 
                        AlignType.Center, 
                        RotateFlipType.Rotate90FlipNone, 
                        scale: 0.4f, 
                        maxWidth: _maxWidth));
                    }
                    else if (text.Length <= 18)
                    {
                        PrintImage(Utilities.GenCode128.Code128Rendering.GetBarcode128AsImage(
                        text,
                        true, 
                        AlignType.Center, 
                        RotateFlipType.Rotate90FlipNone, 
                        scale: 0.35f, 
                        maxWidth: _maxWidth));
                    }
                    else
                    {
                        PrintImage(Utilities.GenCode128.Code128Rendering.GetBarcode128AsImage(
                        text,
                        true, 
                        AlignType.Center, 
                        RotateFlipType.Rotate90FlipNone, 
                        scale: 0.15f, 
                        maxWidth: _maxWidth));
                    }
                }
            }
        }

        /// <summary>
        /// Skipped unless Ready. In command mode, with CuttAfterPrint unset the buffer is flushed
        /// through WriteBuffer; with it set ESC_i is sent. The text path hands an empty string to
        /// SendString instead.
        /// </summary>
        public override void FullCuttingPaper()
        {
            if (this.PrinterState != PrinterState.Ready) return;

            if (this.UseCommands)
            {
                if (!CuttAfterPrint)
                    WriteBuffer();
                else
                    base.SendCommand(PrinterCommands.ESC_i, null, false);
            }
            else
            {
                this.SendString(string.Empty, false);
            }
        }
        /// <summary>
        /// Returns true without querying the device; live status comes from StatusThreadProc
        /// instead.
        /// </summary>
        public override bool CheckPrinter()
        {
            return true;
        }

        #region IDisposable Members
        /// <summary>
        /// Signals exitEvent and joins the status thread before touching the device, so no polling
        /// pass runs against a closed printer. Device cleanup, the port release by PortName and the
        /// clearing of identity fields happen only when open.
        /// </summary>
        public void Dispose()
        {
            if (this.statusCodeThread != null && this.statusCodeThread.IsAlive)
            {
                exitEvent.Set();
                // The join has no timeout, so Dispose blocks until the current pass, including any
                // Open call, and the thread's exit check finish.
                this.statusCodeThread.Join();
                this.statusCodeThread = null;
            }

            if (this.IsOpen)
            {

                base.Close();
                SetDefaultPrinterStates();

                Utilities.SerialPortManager.ReleasePort(this.PortName);
                this.errorCode = 0;
                this.FirmwareVersion = string.Empty;
                this.ManufacturerName = string.Empty;
                this.SerialNumber = string.Empty;
                this.ModelName = string.Empty;
            }

            if (this.oneCheckingEvent != null)
            {
                this.oneCheckingEvent.Close();
            }
            if (this.checkedEvent != null)
            {
                this.checkedEvent.Close();
            }
        }

        #endregion

        /// <summary>
        /// Each self-assignment runs that property's setter with its current value, so any side
        /// effect of the setter is repeated. Treating these lines as no-ops would stop
        /// ResetPrintParams from applying the defaults.
        /// </summary>
        void SendPrintParams()
        {
            this.Encoding = this.Encoding;
            this.Bold = Bold;
            this.Italic = Italic;
            this.Underline = Underline;
            this.CharSpacing = CharSpacing;
            this.AlignType = AlignType;
            this.Font = Font;
            this.CharSize = CharSize;
        }

        #region CheckPrinter

        /// <summary>
        /// Each pass resets the pending fields and calls Open. It then maps newErrorState, commits
        /// cover, error and paper state, raises events for changes and hands the new printer state
        /// to RefreshPrinterState. Exceptions are swallowed so the loop keeps polling.
        /// </summary>
        private void StatusThreadProc()
        {
            while (true)
            {
                try
                {
                    // The event flags are cleared every pass, so events fire only for changes
                    // found in this pass.
                    this.printerIsDetected = false;
                    this.callErrorEvent = false;
                    this.callPrinterStateChangedEvent = false;
                    this.callCoverStateChangedEvent = false;
                    this.callPaperSensorStateChangedEvent = false;

                    this.newPrinterState = this.PrinterState;
                    this.newErrorType = this.ErrorType;
                    // The paper sensor starts at Ready each pass, so Nopaper clears as soon as the
                    // printer stops reporting out of paper or a missing tray.
                    this.newPaperSensorState = PaperSensorState.Ready;
                    this.newCoverState = this.CoverState;
                    this.newErrorState = this.errorState;
                    this.Open();

                    // Set when Open found no installed printer of that name; the error is logged
                    // on every pass while it stays missing.
                    if (!this.printerIsDetected)
                    {
                        this.newPrinterState = PrinterState.Error;
                        this.newErrorType = ErrorType.UnrecoverableError;
                        log.Error("Принтер перестал обнаруживаться");
                    }

                    switch (this.newErrorState)
                    {
                        case ErrorState.PrinterOffline:
                            this.newPrinterState = PrinterState.Error;
                            break;
                        // OK and Paused both count as fully ready: no error, paper present, cover
                        // closed.
                        case ErrorState.PrinterOK            :
                        case ErrorState.PrinterPaused        :
                            this.newPrinterState = PrinterState.Ready;
                            this.newErrorType = ErrorType.NoError;
                            this.newPaperSensorState = PaperSensorState.Ready;
                            this.newCoverState = CoverState.Closed;                            
                            break;
                        case ErrorState.PrinterOutofPaper    :
                        case ErrorState.PrinterTrayMissing   :
                            // Nopaper is added as a flag onto the Ready value set at the start of
                            // the pass.
                            this.newPaperSensorState |= PaperSensorState.Nopaper;
                            break;
                        case ErrorState.PrinterDoorOpen      :
                            this.newCoverState = CoverState.Opened;
                            break;
                        default:
                            // Any other ErrorState skips commit, events and RefreshPrinterState
                            // for this pass. It waits three seconds itself and returns when
                            // exitEvent is set.
                            if (this.exitEvent.WaitOne(3000, false))
                                return;
                            continue;
                    }

                    // Unknown raises the printer-state event on every pass, even without a change.
                    if ((this.PrinterState != this.newPrinterState) || (this.newPrinterState == PrinterState.Unknown))
                        this.callPrinterStateChangedEvent = true;

                    if ((this.CoverState != this.newCoverState))
                        this.callCoverStateChangedEvent = true;

                    this.CoverState = this.newCoverState;


                    // The error event fires only for a change to a non-zero type; clearing to
                    // NoError updates ErrorType silently.
                    if (this.ErrorType != this.newErrorType && this.newErrorType != 0)
                        this.callErrorEvent = true;

                    this.ErrorType = this.newErrorType;


                    if (this.PaperSensorState != this.newPaperSensorState)
                        this.callPaperSensorStateChangedEvent = true;

                    this.PaperSensorState = this.newPaperSensorState;


                    // Events are raised in the order printer state, error, cover, paper sensor.
                    // With CallEventsAsync they are posted to the captured context; otherwise
                    // handlers run on this STA thread.
                    if (this.callPrinterStateChangedEvent)
                    {
                        if (CallEventsAsync)
                            this.asyncOperation.Post(this.onPrinterStateChangedCallback, null);
                        else
                            OnPrinterStateChanged();
                    }

                    if (this.callErrorEvent)
                    {
                        if (CallEventsAsync)
                            this.asyncOperation.Post(this.onErrorCallback, null);
                        else
                            OnError();
                    }


                    if (this.callCoverStateChangedEvent)
                    {
                        if (CallEventsAsync)
                            this.asyncOperation.Post(this.onCoverStateChangedCallback, null);
                        else
                            OnCoverStateChanged();
                    }


                    if (this.callPaperSensorStateChangedEvent)
                    {
                        if (CallEventsAsync)
                            this.asyncOperation.Post(this.onPaperSensorStateChangedCallback, null);
                        else
                            OnPaperSensorStateChanged();
                    }

                    // PrinterState is not assigned directly in this loop; the pending value goes
                    // to RefreshPrinterState after the events.
                    this.RefreshPrinterState(this.newPrinterState);
                }
                catch
                {
                }
                // Three seconds between passes; a set exitEvent ends the loop and lets Dispose's
                // Join return.
                if (this.exitEvent.WaitOne(3000, false))
                {
                    break;
                }
            }
        }
        #endregion     
        /// <summary>
        /// Upper width limit, in the units ResizeBitmap and the barcode renderer take, for every
        /// image and barcode in text mode.
        /// </summary>
        private const int _maxWidth = 576;
        private Thread statusCodeThread;
        private ManualResetEvent exitEvent;
        private ManualResetEvent checkedEvent;
        private AutoResetEvent oneCheckingEvent;
        

        /// <summary>
        /// Read by ErrorTypeDescription and reset to 0 by Dispose.
        /// </summary>
        private byte errorCode;

        private bool printerIsDetected;
        /// <summary>
        /// The new* fields are pending values written by Open and the switch in StatusThreadProc;
        /// each pass compares them with the committed base states.
        /// </summary>
        private PrinterState newPrinterState;
        private ErrorType newErrorType;
        private PaperSensorState newPaperSensorState;
        private CoverState newCoverState;
        private ErrorState newErrorState;
        private ErrorState errorState;
        private bool callErrorEvent;
        private bool callPrinterStateChangedEvent;
        private bool callCoverStateChangedEvent;
        private bool callPaperSensorStateChangedEvent;

        public static readonly log4net.ILog log = log4net.LogManager.GetLogger("WindowsPrinter");
    }
}
