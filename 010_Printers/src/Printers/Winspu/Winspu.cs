/*
 * Drives a receipt printer through a USBPrinter instance with raw byte commands and code page 866
 * text. Open accepts only an empty port or "usb" together with a device found by SearchUsbPrinter,
 * and throws PortNotOpen otherwise. Init sends ESC_AND, applies the print parameters again (each
 * overridden setter sends its command) and starts an STA status thread, which sets printer, paper
 * and cover states to ready every second until exitEvent is set. ProcessASB turns a status byte
 * and two DLE_EOT replies into states and raises change events through the AsyncOperation captured
 * at construction.
 */
using System;
using System.Linq;
using System.Text;
using Printers.PrinterTypes;
using Printers.Interface;
using Interfaces.Printers;
using System.Drawing;
using System.Threading;
using Interfaces.Printers.Enum;
using PrinterException = Interfaces.Printers.PrinterException;
using System.ComponentModel;

namespace Printers.Printers.Winspu
{
    public class Winspu : BasePrinter, IDisposable
    {
        private Thread statusCodeThread;
        private ManualResetEvent exitEvent;
        private ManualResetEvent checkedEvent;
        private AutoResetEvent oneCheckingEvent;

        /// <summary>
        /// The port string is kept only for the check in Open. The AsyncOperation captures the
        /// constructing thread's SynchronizationContext, which ProcessASB posts events to.
        /// </summary>
        public Winspu(string port)
        {
            printer = new USBPrinter();
            this.port = port;
            this.Encoding = this.DefaultEncoding = Encoding.GetEncoding(866);

            exitEvent = new ManualResetEvent(false);
            oneCheckingEvent = new AutoResetEvent(true);
            checkedEvent = new ManualResetEvent(false);

            this.asyncOperation = AsyncOperationManager.CreateOperation(null);
            this.onPrinterStateChangedCallback = this.OnPrinterStateChangedCallback;
            this.onCoverStateChangedCallback = this.OnCoverStateChangedCallback;
            this.onPaperSensorStateChangedCallback = this.OnPaperSensorStateChangedCallback;
            this.onErrorCallback = this.OnErrorCallback;
            this.onPaperFeedCallback = this.OnPaperFeedCallback;
        }

        /// <summary>
        /// Every second, sets printer and paper to Ready, closes the cover and clears paper feed.
        /// These assignments bypass the change detection in ProcessASB, so no events are raised
        /// here, and any exception from the setters is swallowed.
        /// </summary>
        private void StatusCodeThreadProc()
        {
            byte[] result = new byte[1];

            while (true)
            {
                try
                {
                    PrinterState = PrinterState.Ready;
                    this.PaperSensorState = PaperSensorState.Ready;
                    this.CoverState = CoverState.Closed;
                    this.IsPaperFeed = false;
                }
                catch
                {
                }

                if (this.exitEvent.WaitOne(1000, false))
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Stores the value, then sends ESC_under with 1 or 0 from Convert.ToByte(bool); every set
        /// sends, even with an unchanged value.
        /// </summary>
        public override bool Underline
        {
            get
            {
                return base.Underline;
            }
            set
            {
                base.Underline = value;
                printer.SendCommand(PrinterCommands.ESC_under, new byte[] { Convert.ToByte(value) });
            }
        }
        /// <summary>
        /// Values outside 0 to 255 throw InvalidParameter before anything is stored or sent, so the
        /// previous spacing remains.
        /// </summary>
        public override int CharSpacing
        {
            get
            {
                return base.CharSpacing;
            }
            set
            {
                if (value < 0 || value > 0xff)
                {
                    throw new PrinterException(StatusCode.InvalidParameter);
                }

                base.CharSpacing = value;
                printer.SendCommand(PrinterCommands.ESC_SP, new byte[] { Convert.ToByte(value) });
            }
        }
        /// <summary>
        /// The enum value is converted to a byte and sent with ESC_a after being stored.
        /// </summary>
        public override AlignType AlignType
        {
            get
            {
                return base.AlignType;
            }
            set
            {
                base.AlignType = value;
                printer.SendCommand(PrinterCommands.ESC_a, new byte[] { Convert.ToByte(value) });
            }
        }
        /// <summary>
        /// Starts at 0x21; SendPrintParams sends it again with ESC_t on every ResetPrintParams.
        /// </summary>
        byte characterCode = 0x21;
        public byte CharacterCode
        {
            get
            {
                return characterCode;
            }
            set
            {
                characterCode = value;
                printer.SendCommand(PrinterCommands.ESC_t, new byte[] { value });
            }
        }
        public override bool IsOpen
        {
            get
            {
                return printer.IsOpen;
            }
        }
        public override string PortName
        {
            get
            {
                return printer.PortName;
            }
            set
            {
                printer.PortName = value;
            }
        }
        /// <summary>
        /// Reports 0 and ignores writes unless the underlying printer is a COMPrinter.
        /// </summary>
        public override int BaudRate
        {
            get
            {
                return (printer as COMPrinter == null) ? 0 : (printer as COMPrinter).BaudRate;
            }
            set
            {
                if (printer as COMPrinter != null)
                {
                    (printer as COMPrinter).BaudRate = value;
                }
            }
        }

        public override int ReadWriteTimeout
        {
            get
            {
                return printer.ReadWriteTimeout;
            }
            set
            {
                printer.ReadWriteTimeout = value;
            }
        }
        public override string Name
        {
            get
            {
                return "Winspu";
            }
        }
        /// <summary>
        /// Appends one message per set flag with no separator; AutoCutterError plus
        /// UnrecoverableError gives "Auto cutter errorUnrecoverable error", and NoError gives an
        /// empty string.
        /// </summary>
        public override string ErrorTypeDescription
        {
            get
            {
                var s = string.Empty;

                if ((ErrorType & (ErrorType.PresenterError)) > 0)
                {
                    s += "Presenter error";
                }

                if ((ErrorType & (ErrorType.AutoCutterError)) > 0)
                {
                    s += "Auto cutter error";
                }

                if ((ErrorType & (ErrorType.UnrecoverableError)) > 0)
                {
                    s += "Unrecoverable error";
                }

                if ((ErrorType & (ErrorType.AutoRecoveryError)) > 0)
                {
                    s += "Auto recovery error";
                }

                return s;
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a non-empty port other than "usb" (in any
        /// case) throws before SearchUsbPrinter runs. With an empty port or "usb", a false search
        /// result throws. Either throw, or any other exception, is caught and the port closed, so
        /// every failure surfaces as PortNotOpen from the IsOpen check below.
        /// </summary>
        public override void Open()
        {
            try
            {
                if (!string.IsNullOrEmpty(port) && !port.ToLower().Equals("usb") ||
                    !SearchUsbPrinter(0x483, 0x5840, true))
                {
                    throw new PrinterException(StatusCode.PortNotOpen);
                }
            }
            catch (Exception)
            {
                printer.ClosePort();
            }
            if (!printer.IsOpen)
            {
                throw new PrinterException(StatusCode.PortNotOpen);
            }
            // Dispose closes exitEvent, so after Close this path creates a new one that a later
            // Init's thread can wait on.
            if (!this.exitEvent.SafeWaitHandle.IsClosed)
            {
                exitEvent.Reset();
            }
            else
            {
                exitEvent = new ManualResetEvent(false);
            }
        }

        public override void Close()
        {
            this.Dispose();
        }
        /// <summary>
        /// ESC_AND is sent before the parameters, so the setters' commands come after it; the
        /// thread starts only if none exists.
        /// </summary>
        public override void Init()
        {
            printer.SendCommand(PrinterCommands.ESC_AND);
            ResetPrintParams();
            if (this.statusCodeThread == null)
            {
                this.statusCodeThread = new Thread(StatusCodeThreadProc)
                {
                    Name = "Winspu"
                };
                this.statusCodeThread.SetApartmentState(ApartmentState.STA);
                this.statusCodeThread.Start();
            }
        }

        /// <summary>
        /// Returns fixed manufacturer and model names without querying the device.
        /// </summary>
        public override bool Identify()
        {
            this.ManufacturerName = "Winspu";
            this.ModelName = "KM1X";
            return true;
        }

        public override void ResetPrintParams()
        {
            SetDefaultPrintParams();
            SendPrintParams();
        }

        /// <summary>
        /// Only "³" is replaced; tabs are kept. The text is split on CRLF, each non-empty segment
        /// is converted from UTF-16 to the current Encoding and sent, and each break becomes an LF
        /// command; "A\r\nB" with lineFeed false sends "A", LF, "B".
        /// </summary>
        public override void PrintText(string text, bool lineFeed)
        {
            text = text.Replace("³", "i");
            Encoding _encoding = Encoding.Unicode;
            int start = 0;
            int end = 0;
            string s = string.Empty;
            byte[] array = null;
            byte[] array1 = null;

            while ((end = text.IndexOf("\r\n", start)) != -1)
            {
                s = text.Substring(start, end - start);
                start = end + 2;
                if (s != string.Empty)
                {
                    array = _encoding.GetBytes(s);
                    array1 = System.Text.Encoding.Convert(_encoding, Encoding, array);
                    printer.SendCommand(array1);
                }

                printer.SendCommand(PrinterCommands.LF);

            }

            s = text.Substring(start, text.Length - start);
            if (s != string.Empty)
            {
                array = _encoding.GetBytes(s);
                array1 = System.Text.Encoding.Convert(_encoding, Encoding, array);
                printer.SendCommand(array1);
            }

            if (lineFeed)
            {
                printer.SendCommand(PrinterCommands.LF);
            }
        }

        /// <summary>
        /// Runs only when Ready and sends three commands in order. The payload starts with a length
        /// byte, so "42" gives {2, '4', '2'}; text over 255 characters wraps in the byte cast.
        /// </summary>
        public override void PrintBarcode(string text)
        {
            if(this.PrinterState == PrinterState.Ready)
            {
                var array = Encoding.ASCII.GetBytes(text);
                byte[] data = new byte[array.Length + 1];
                int i = 1;
                foreach (var b in array)
                {
                    data[i] = b;
                    i++;
                }
                data[0] = (byte)(data.Length - 1);
                //отключить режим smart bar
                printer.SendCommand(new byte[] { 0x1b, 0x65, 0x02 });
                //высота штриха
                printer.SendCommand(new byte[] { 0x1b, 0x68, 0x96 });
                //len + code
                printer.SendCommand(new byte[] { 0x1b, 0x6b, 0x48 }, data);
            }
        }

        /// <summary>
        /// Skipped unless Ready; LF is sent before ESC_i.
        /// </summary>
        public override void FullCuttingPaper()
        {
            if(this.PrinterState == PrinterState.Ready)
            {
                printer.SendCommand(PrinterCommands.LF);
                printer.SendCommand(PrinterCommands.ESC_i);
            }
        }

        #region IDisposable Members
        /// <summary>
        /// The status thread is stopped before the wait handles are closed, even when the device
        /// no longer reports open. Device cleanup runs only when open. Open recreates only
        /// exitEvent.
        /// </summary>
        public void Dispose()
        {
            // Waits at most two seconds, and the field is cleared even if the thread has not yet
            // ended.
            if (this.statusCodeThread != null && this.statusCodeThread.IsAlive)
            {
                exitEvent.Set();
                this.statusCodeThread.Join(TimeSpan.FromSeconds(2));
                this.statusCodeThread = null;
            }

            // The device is disposed through its IDisposable cast, and the port is released by the
            // name PortName reads from it.
            if (this.IsOpen)
            {

                ((IDisposable)printer).Dispose();
                SetDefaultPrinterStates();

                Utilities.SerialPortManager.ReleasePort(this.PortName);
                this.FirmwareVersion = string.Empty;
                this.ManufacturerName = string.Empty;
                this.SerialNumber = string.Empty;
                this.ModelName = string.Empty;
            }

            if (this.exitEvent != null)
            {
                this.exitEvent.Close();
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
        /// Each self-assignment runs the overridden setter, so Underline, CharSpacing, AlignType
        /// and CharacterCode send their commands again. An out-of-range CharSpacing would throw
        /// here.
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

            this.CharacterCode = CharacterCode;
        }


        /// <summary>
        /// count acts as an end index: offset 2 with count 10 decodes the 8 bytes from index 2.
        /// </summary>
        string GetStringFromArray(Encoding encoding, byte[] array, int offset, int count)
        {
            return new string(encoding.GetChars(array, offset, count - offset));
        }

        /// <summary>
        /// Splits "KEY:VALUE;..." pairs and returns the first value whose key matches
        /// case-insensitively, or an empty string when none does. "MFG:A;MDL:B" with "mdl" gives
        /// "B". Only the text between the first and second colon is returned.
        /// </summary>
        string GetItemFromDeviceID(string deviceId, string itemName)
        {
            string itemValue = string.Empty;

            string[] items = deviceId.Split(';');
            foreach (var item in items)
            {
                string[] names = item.Split(':');
                if (names.Length >= 2
                    && names[0].Equals(itemName, StringComparison.InvariantCultureIgnoreCase))
                {
                    itemValue = names[1];
                    return itemValue;
                }
            }
            return itemValue;
        }
        /// <summary>
        /// Returns true without querying; ProcessASB holds the device status decoding.
        /// </summary>
        public override bool CheckPrinter()
        {
            return true;
        }

        /// <summary>
        /// Bit 0x08 of the incoming byte selects Error or Ready. The DLE_EOT 2 reply gives paper
        /// out (0x20), paper feed (0x08) and cover open (0x04); the DLE_EOT 3 reply gives auto
        /// cutter (0x08) and unrecoverable (0x20) errors. Error type and paper sensor start clean,
        /// so conditions no longer reported are cleared.
        /// </summary>
        private void ProcessASB(byte[] result)
        {
            int presenter = result[0] & 0x08;

            bool printerState = false;
            bool errorState = false;
            bool coverState = false;
            bool paperFeedState = false;
            bool paperSensorState = false;

            var newPrinterState = this.PrinterState;
            var newErrorType = ErrorType.NoError;
            var newPaperSensorState = PaperSensorState.Ready;
            var newCoverState = this.CoverState;

            var isPaperFeed = false;

            newPrinterState = presenter == 0x08 ? PrinterState.Error : PrinterState.Ready;

            // The caller's array is replaced; each reply is read into its own fresh one-byte
            // buffer.
            result = new byte[1];
            printer.SendCommand(PrinterCommands.DLE_EOT, new byte[] { 0x02 });
            printer.ReadResponse(result, 0, result.Length);
            if (result.Length == 1)
            {
                int paper = result[0] & 0x20;
                int presenterStatus = result[0] & 0x08;
                int cover = result[0] & 0x04;

                newCoverState = cover == 0x04 ? CoverState.Opened : CoverState.Closed;

                if (presenterStatus == 0x08)
                {
                    isPaperFeed = true;
                }

                if (paper == 0x20)
                {
                    newPaperSensorState |= PaperSensorState.Nopaper;
                }
            }

            result = new byte[1];
            printer.SendCommand(PrinterCommands.DLE_EOT, new byte[] { 0x03 });
            printer.ReadResponse(result, 0, result.Length);
            if (result.Length == 1)
            {
                int recovery = result[0] & 0x20;
                int autoCutter = result[0] & 0x08;

                if (autoCutter == 0x08)
                {
                    newErrorType |= ErrorType.AutoCutterError;
                }

                if (recovery == 0x20)
                {
                    newErrorType |= ErrorType.UnrecoverableError;
                }
            }

            // Unknown raises the printer-state event even without a change.
            if ((this.PrinterState != newPrinterState) || (newPrinterState == PrinterState.Unknown))
                printerState = true;

            this.PrinterState = newPrinterState;


            if ((this.CoverState != newCoverState))
                coverState = true;

            this.CoverState = newCoverState;



            // The paper-feed event fires only when feed turns on, not when it turns off.
            if ((this.IsPaperFeed != isPaperFeed) && isPaperFeed == true)
                paperFeedState = true;

            this.IsPaperFeed = isPaperFeed;


            // The error event fires only for a change to a non-zero type; clearing to NoError
            // stays silent.
            if (this.ErrorType != newErrorType && newErrorType != 0)
                errorState = true;

            this.ErrorType = newErrorType;


            if (this.PaperSensorState != newPaperSensorState)
                paperSensorState = true;

            this.PaperSensorState = newPaperSensorState;


            // Events run in the order printer state, error, cover, paper feed, paper sensor. They
            // are posted to the captured context when CallEventsAsync is set, and otherwise run on
            // the calling thread.
            if (printerState)
            {
                if (CallEventsAsync)
                    this.asyncOperation.Post(onPrinterStateChangedCallback, null);
                else
                    OnPrinterStateChanged();
            }

            if (errorState)
            {
                if (CallEventsAsync)
                    this.asyncOperation.Post(this.onErrorCallback, null);
                else
                    OnError();
            }

            if (coverState)
            {
                if (CallEventsAsync)
                    this.asyncOperation.Post(this.onCoverStateChangedCallback, null);
                else
                    OnCoverStateChanged();
            }

            if (paperFeedState)
            {
                if (CallEventsAsync)
                    this.asyncOperation.Post(this.onPaperFeedCallback, null);
                else
                    OnPaperFeed();
            }

            if (paperSensorState)
            {
                if (CallEventsAsync)
                    this.asyncOperation.Post(this.onPaperSensorStateChangedCallback, null);
                else
                    OnPaperSensorStateChanged();
            }
        }
    }
}
