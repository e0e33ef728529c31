/*
 * Drives a printer installed in Windows in one of two modes, chosen by UseCommands. With commands,
 * raw bytes collect in AccumulatingBuffer and WriteToPrinter sends them through the Win32 spooler
 * API as a RAW document. Without commands, text runs (string arrays of text and style code) and
 * bitmaps queue in AccumulatingStringBuffer, and the PrintPage handler of a System.Drawing
 * PrintDocument lays them out. If the printer settings are invalid and UseCommands is off, the
 * queue is printed through a WPF FlowDocument instead. RefreshPrinterState builds a temporary
 * WindowsPrinter from the installed spooler printer, maps its PrintQueueStatus flags onto printer,
 * paper and cover states, and flags which change events to raise. A background STA thread started
 * by Init repeats this refresh until ExitEvent is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Interfaces.DB;
using Interfaces.Event;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Garvifen.BusinessObjects.Event;
using PrintersManager.Helpers;
using Printers.Other;
using Utilities;
using Utilities.GenCode128;
using FlowDocument = System.Windows.Documents.FlowDocument;
using Image = System.Windows.Controls.Image;
using Paragraph = System.Windows.Documents.Paragraph;
using PrintDialog = System.Windows.Controls.PrintDialog;
using PrintDocument = System.Drawing.Printing.PrintDocument;

namespace PrintersManager.Printers.WindowsPrinters
{
	public class WindowsPrinter : BasePrinter, IDisposable
	{
		#region private fields

		private Thread statusCodeThread;
		/// <summary>
		/// Raw command bytes collected by WriteToBuffer. Each append copies into a new array, and
		/// the buffer is reset to an empty array once it has been written.
		/// </summary>
		private byte[] accumulatingBuffer = new byte[0];
		/// <summary>
		/// Pending items for the drawing path. Each item is either a string array {text, style
		/// code} or a Bitmap. Style codes are 1 bold, 2 italic, 3 underline, anything else regular.
		/// </summary>
		private Queue<object> accumulatingStringBuffer = new Queue<object>();
		/// <summary>
		/// Pixel width that images and barcodes are resized or rendered to before they are queued.
		/// </summary>
		private const int _maxWidth = 576;
		private IDBEventManager _eventManager;
		/// <summary>
		/// Starts at construction time, so the first healthy-status event can be logged only after
		/// five minutes.
		/// </summary>
		private DateTime _lastStatusChecking = DateTime.Now;
		#endregion

		#region public properties
		/// <summary>
		/// Resolved from DependencyManager on first access and cached in _eventManager.
		/// </summary>
		public IDBEventManager EventManager => _eventManager = _eventManager ?? DependencyManager.Resolve<IDBEventManager>();

		public string DriverName { get; set; }

		public string PrinterName { get; set; }

		public PrintQueueStatus ErrorState { get; set; }

		protected override int _defautOffsetX
		{
            // Scales the left margin by 3.779 and truncates the result, so a margin of 10 gives
            // 37.
            get { return (int)(PrinterMarginLeft * 3.779f); }
        }

		protected override int _offsetMarginRight
		{
			// Scaled the same way; PrintPage subtracts it from the printable width.
			get { return (int)(PrinterMarginRight * 3.779f); }
		}

		public byte[] AccumulatingBuffer
		{
			get { return accumulatingBuffer; }
		}

		public Queue<object> AccumulatingStringBuffer
		{
			get { return accumulatingStringBuffer; }
            set { accumulatingStringBuffer = value; }
		}

		#endregion

		#region constructors

		public WindowsPrinter()
		{
			// Sets the base font size used by both rendering paths and a three-second status
			// polling interval.
			FontSettings.CharSize = 16;
			StatusCheckTimeOut = TimeSpan.FromSeconds(3);
		}

		/// <summary>
		/// A call with no arguments binds to the parameterless constructor, because C# prefers a
		/// candidate that needs no default arguments. The default here therefore applies only to
		/// explicit named or optional use.
		/// </summary>
		public WindowsPrinter(string printerName = "Generic / Text Only")
			: this()
		{
			PrinterName = printerName;
		}

		/// <summary>
		/// Builds a state snapshot of a spooler printer for RefreshPrinterState. A null printer
		/// leaves DriverName null, which RefreshPrinterState treats as no match.
		/// </summary>
		public WindowsPrinter(IInstalledPrinter installedPrinter)
			: this()
		{
			if (installedPrinter == null)
			{
				return;
			}

			PrinterState = PrinterState.Ready;
			PaperSensorState = PaperSensorState.None;
			CoverState = CoverState.Norm;
			PrinterName = installedPrinter.Name;
			PortName = installedPrinter.PortName;
			ModelName = installedPrinter.Name;
			DriverName = installedPrinter.DriverName;
			// Offline maps to AccessDenied. ParseErrorState can then only move the states away
			// from the Ready, None and Norm values set above.
			ErrorType = installedPrinter.IsOffline ? ErrorType.AccessDenied : ErrorType.Norm;
			ErrorState = installedPrinter.PrintQueue.QueueStatus;
			// The spooler's status text is kept only when at least one queue flag is set.
			PrinterStateDesc = ErrorState == PrintQueueStatus.None ? string.Empty : installedPrinter.Status;
			ParseErrorState(ErrorState);
		}
		#endregion

		public override string ToString()
		{
			return PrinterName;
		}


		#region details

		public override bool IsOpen
		{
			// True only when the last refresh found the printer Ready. SendCommand and WriteBuffer
			// throw Busy otherwise, and Dispose does nothing.
			get { return PrinterState == PrinterState.Ready; }
		}
		#endregion
		#region private methods
		/// <summary>
		/// Offline, PaperOut, DoorOpen, PaperJam and OutputBinFull each make the printer Error,
		/// while TonerLow only adds PaperNearEnd. For example, PaperOut|TonerLow gives
		/// PaperNearEnd|PaperEnd with Error. PaperJam or OutputBinFull replace the paper state with
		/// PaperJam instead of adding to it.
		/// </summary>
		private void ParseErrorState(PrintQueueStatus errorState)
		{
			if ((errorState & PrintQueueStatus.Offline) == PrintQueueStatus.Offline)
			{
				PrinterState = PrinterState.Error;
			}
			if ((errorState & PrintQueueStatus.TonerLow) == PrintQueueStatus.TonerLow)
			{
				PaperSensorState |= PaperSensorState.PaperNearEnd;
			}
			if ((errorState & PrintQueueStatus.PaperOut) == PrintQueueStatus.PaperOut)
			{
				PaperSensorState |= PaperSensorState.PaperEnd;
				PrinterState = PrinterState.Error;
			}
			if ((errorState & PrintQueueStatus.DoorOpen) == PrintQueueStatus.DoorOpen)
			{
				CoverState = CoverState.Open;
				PrinterState = PrinterState.Error;
			}
			if ((errorState & PrintQueueStatus.PaperJam) == PrintQueueStatus.PaperJam ||
				(errorState & PrintQueueStatus.OutputBinFull) == PrintQueueStatus.OutputBinFull)
			{
				PaperSensorState = PaperSensorState.PaperJam;
				PrinterState = PrinterState.Error;
			}
		}

		/// <summary>
		/// Draws every queued item on a single page (HasMorePages is false), dequeuing as it goes.
		/// Text runs flow left to right from the left offset, a newline item moves down, and a
		/// bitmap is drawn at the cursor before the next item starts at the left edge.
		/// </summary>
		private void PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			var currentFont = new Font("Tahoma", FontSettings.CharSize);           
			float y = 0;                                                         
			float x = _defautOffsetX;
			// Line heights the next newline item advances. A one-line run sets it to 1, a run with
			// no measured lines sets it to 0, and a multi-line run sets it to 1 after y has
			// already moved to that run's last line.
			var nextOffsetY = 1;
			var height = currentFont.Height;
			RectangleF point = e.MarginBounds;
			// The width is the printable width minus the right margin minus 15 more. The height is
			// unbounded, so MeasureString wraps only by width.
			point.Size = new SizeF(e.PageSettings.PrintableArea.Width - _offsetMarginRight - 15, float.MaxValue);
			e.HasMorePages = false;
			while (AccumulatingStringBuffer.Count > 0)
			{
				object currentdata = AccumulatingStringBuffer.Dequeue();
				if (currentdata == null)
				{
					// A null item ends the page early and leaves any later items in the queue.
					break;
				}
				var textdata = currentdata as string[];
				if (textdata != null)
				{
					var text = textdata[0];
					// Each run builds its font from the previous one with only the given style, so
					// styles never combine. For example, code 1 followed by code 0 returns to
					// regular.
					var fontStyle = int.Parse(textdata[1]);
					switch (fontStyle)
					{
						case 1:
							currentFont = new Font(currentFont, System.Drawing.FontStyle.Bold);
							break;
						case 2:
							currentFont = new Font(currentFont, System.Drawing.FontStyle.Italic);
							break;
						case 3:
							currentFont = new Font(currentFont, System.Drawing.FontStyle.Underline);
							break;
						default:
							currentFont = new Font(currentFont, System.Drawing.FontStyle.Regular);
							break;
					}
					if (text != Environment.NewLine)
					{
						int textLenght;
						int linesFilled = 0;
						// Width left on the current line, clamped to 1 so MeasureString never gets
						// zero or a negative width. For example, 500 wide with x at 480 leaves 20.
						var boundWidth = point.Size.Width - x > 0 ? point.Size.Width - x : 1;
						var size = e.Graphics.MeasureString(text, currentFont, new SizeF(boundWidth, point.Size.Height), StringFormat.GenericTypographic, out textLenght, out linesFilled);
						// A run that would need more than two lines when it starts mid-line moves
						// to a fresh line, loses its leading spaces, and is measured again at full
						// width.
						if (Math.Ceiling(size.Height) > currentFont.Height*2 && x > _defautOffsetX)
						{
							y += (nextOffsetY*height);
							x = _defautOffsetX;
							text = text.TrimStart();
							boundWidth = point.Size.Width - x > 0 ? point.Size.Width - x : 1;
							size = e.Graphics.MeasureString(text, currentFont, new SizeF(boundWidth, point.Size.Height), StringFormat.GenericTypographic, out textLenght, out linesFilled);
						}
						point.Location = new PointF(x, y);
						e.Graphics.DrawString(text, currentFont, System.Drawing.Brushes.Black, point, StringFormat.GenericTypographic);
						if (linesFilled > 1)
						{
							y += ((linesFilled - 1)*height);
							nextOffsetY = 1;
						}
						else
						{
							nextOffsetY = linesFilled;
						}
						x += size.Width;
					}
					else
					{
						y += (nextOffsetY*height);
						x = _defautOffsetX;
					}
				}
				else
				{
					var image = currentdata as Bitmap;
					if (image != null)
					{
						// The image fits the space from the cursor to the layout edges, scaled
						// down by the smaller ratio to keep its aspect. For example, 800x200 with
						// 500 pixels left gives a scale of 0.625 and draws it at 500x125.
						float width = point.Width - x;
						float height2 = point.Height - y;
						int w = image.Width;
						int h = image.Height;
						if (image.Width > width || image.Height > height2)
						{
							float scale = Math.Min(width/image.Width, height2/image.Height);
							w = (int) (image.Width*scale);
							h = (int) (image.Height*scale);
						}
						var rect = new Rectangle((int) x, (int) y, w, h);
						e.Graphics.DrawImage(image, rect);
						y += h;
						x = _defautOffsetX;
					}
				}
			}
		}

		#endregion
		#region public methods
		/// <summary>
		/// Refreshes immediately, then again every StatusCheckTimeOut until ExitEvent is signalled.
		/// A failed refresh is logged so the loop keeps running.
		/// </summary>
		public override void StatusThreadProc()
		{
			do
			{
				try
				{
					RefreshPrinterState(PrinterState);
				}
				catch (Exception exception)
				{
					Log.Error("Ошибка при чтении статуса", exception);
				}
			} while (!ExitEvent.WaitOne(StatusCheckTimeOut, false));
		}

		/// <summary>
		/// Creates the polling thread only once. SetApartmentState must run before Start, or the
		/// thread would not get the STA setting.
		/// </summary>
		public override void Init()
		{
			if (StatusCodeThread == null)
			{
				StatusCodeThread = new Thread(StatusThreadProc) { Name = Name };
				StatusCodeThread.SetApartmentState(ApartmentState.STA);
				StatusCodeThread.Start();
			}
		}

		/// <summary>
		/// Buffered by default: the bytes are appended to AccumulatingBuffer and not sent to the
		/// printer.
		/// </summary>
		public virtual void SendCommand(byte[] command, byte[] data = null)
		{
			SendCommand(command, data, true);
		}

		public virtual void SendString(string data, bool sendToBuffer = true)
		{
			SendString(data, 0, sendToBuffer);
		}
		/// <summary>
		/// Sends with cuttPaper true, so an unbuffered call also cuts when CuttAfterPrint is set.
		/// </summary>
		public virtual void SendString(string data, int styleType, bool sendToBuffer)
		{
            SendString(data, styleType, sendToBuffer, true);
		}
		/// <summary>
		/// With sendToBuffer the item is only queued. Otherwise the items already queued are
		/// printed, and data itself is not added.
		/// </summary>
		public virtual void SendImage(object data, bool sendToBuffer, bool cuttPaper = true)
		{
			if (sendToBuffer)
			{
				accumulatingStringBuffer.Enqueue(data);
				return;
			}
			try
			{
				var pd = new PrintDocument();
				pd.PrintPage += PrintPage;
				pd.PrinterSettings.PrinterName = PrinterName;
				var ppc = new System.Drawing.Printing.StandardPrintController();
				pd.PrintController = ppc;
				// If the spooler rejects PrinterName and UseCommands is off, the queue goes to the
				// WPF path. If UseCommands is on, nothing prints and the queue is kept.
				if (!UseCommands && !pd.PrinterSettings.IsValid)
				{
					PrintOtherCommand();
					return;
				}
				if (!pd.PrinterSettings.IsValid)
				{
					return;
				}
				pd.Print();
				// The cut is sent as a separate raw job after the drawn page.
				if (cuttPaper && CuttAfterPrint)
				{
					WriteToPrinter(CuttCommand, CuttCommand.Length);
				}
			}
			catch (Exception exception)
			{
			    Log.Error(exception);
				throw new PrinterException(StatusCode.FailCommand);
			}
		}
		#region printing methods

		/// <summary>
		/// Queues a styled run, or prints the whole queue as one page through PrintPage. With
		/// sendToBuffer false the data is not queued, so SendString(String.Empty, false) acts as a
		/// flush of the queue.
		/// </summary>
		public virtual void SendString(string data, int styleType = 0, bool sendToBuffer = true, bool cuttPaper = true)
		{
			if (sendToBuffer)
			{
				// The style is stored as an invariant-culture string so that int.Parse in
				// PrintPage and PrintOtherCommand reads it back.
				accumulatingStringBuffer.Enqueue(new []{ data, styleType.ToString(CultureInfo.InvariantCulture) });
				return;
			}
			try
			{
				var pd = new PrintDocument();
				pd.PrintPage += PrintPage;
				pd.PrinterSettings.PrinterName = PrinterName;
				var ppc = new System.Drawing.Printing.StandardPrintController();
				pd.PrintController = ppc;
				if (!UseCommands && !pd.PrinterSettings.IsValid)
				{
					PrintOtherCommand();
					return;
				}
				if (!pd.PrinterSettings.IsValid)
				{
					return;
				}
				pd.Print();
				if (cuttPaper && CuttAfterPrint)
				{
					WriteToPrinter(CuttCommand, CuttCommand.Length);
				}
			}
			catch (Exception exception)
			{
			    Log.Error(exception);
				throw new PrinterException(StatusCode.FailCommand);
			}
		}

		/// <summary>
		/// With UseCommands, the base class handles the image only when Printer is set. Otherwise a
		/// non-null bitmap is resized to _maxWidth and queued for the drawing path.
		/// </summary>
		protected override void PrintBitImage(Bitmap image)
		{
            if (UseCommands)
            {
                if (Printer == null) return;
                base.PrintBitImage(image);
                return;
            }
            if (image == null)
			{
				return;
			}
			var tempImage = ImageHelper.ResizeBitmap(image, _maxWidth);
			SendImage(tempImage, true);
		}
		/// <summary>
		/// Routes the image the same way as PrintBitImage.
		/// </summary>
		protected override void PrintRasterImage(Bitmap image = null)
		{
			if (UseCommands)
			{
                if(Printer == null)return;
			    base.PrintRasterImage(image);
				return;
			}
			if (image == null)
			{
				return;
			}

			var tempImage = ImageHelper.ResizeBitmap(image, _maxWidth);
			SendImage(tempImage, true);

		}

	    #endregion
		#region port methods
		/// <summary>
		/// Builds one WPF paragraph from the queue: text runs become Tahoma spans styled by their
		/// code, newline items become line breaks, and bitmaps become unscaled images. It prints
		/// through PrintDialog.PrintDocument without calling ShowDialog.
		/// </summary>
		private void PrintOtherCommand()
		{
			var dialog = new PrintDialog();
			var flowDocument = new FlowDocument();
			flowDocument.IsHyphenationEnabled = true;
			flowDocument.PagePadding = new Thickness(0);
			var parag = new Paragraph
			{
				Margin = new Thickness(10),
				Padding = new Thickness(0),
			};
			// Drains the queue like PrintPage does, and a null item likewise stops it and leaves
			// the rest queued.
			while (AccumulatingStringBuffer.Count > 0)
			{
				object currentdata = AccumulatingStringBuffer.Dequeue();
				if (currentdata == null)
				{
					break;
				}
				var textdata = currentdata as string[];
				if (textdata != null)
				{
					var text = textdata[0];
					var fontStyle = int.Parse(textdata[1]);
					Span span;
					switch (fontStyle)
					{
						case 1:
							span = new Span
							{
								FontFamily = new System.Windows.Media.FontFamily("Tahoma"),
								FontSize = FontSettings.CharSize,
								FontWeight = FontWeights.Heavy,
							};
							break;
						case 2:
							span = new Span
							{
								FontFamily = new System.Windows.Media.FontFamily("Tahoma"),
								FontSize = FontSettings.CharSize,
								FontStyle = FontStyles.Italic,
							};
							break;
						case 3:
							span = new Span
							{
								FontFamily = new System.Windows.Media.FontFamily("Tahoma"),
								FontSize = FontSettings.CharSize,
								TextDecorations = System.Windows.TextDecorations.Underline,
							};
							break;
						default:
							span = new Span
							{
								FontFamily = new System.Windows.Media.FontFamily("Tahoma"),
								FontSize = FontSettings.CharSize,
								FontWeight = FontWeights.Normal,
							};
							break;
					}
					span.Inlines.Add(text);
					// A newline item is added as a LineBreak, and the span built for it is
					// discarded.
					if (text != Environment.NewLine)
					{
						parag.Inlines.Add(span);
					}
					else
					{
						parag.Inlines.Add(new LineBreak());
					}
				}
				else
				{
					var image = currentdata as Bitmap;
					if (image != null)
					{
						// The GDI bitmap is turned into a WPF BitmapSource and shown at its own
						// pixel size with side margins of 5.
						var src = Imaging.CreateBitmapSourceFromHBitmap(
							image.GetHbitmap(),
							IntPtr.Zero,
							Int32Rect.Empty,
							BitmapSizeOptions.FromEmptyOptions());
						var img = new Image
						{
							Source = src,
							Stretch = Stretch.None,
							Width = src.Width,
							Height = src.Height,
							Margin = new Thickness(5, 0, 5, 0)
						};
						parag.Inlines.Add(new InlineUIContainer(img));
					}
				}
			}
			flowDocument.Blocks.Add(parag);
			flowDocument.Name = "FlowDoc";
			var document = flowDocument as IDocumentPaginatorSource;
			dialog.PrintDocument(document.DocumentPaginator, "Printing");
		}

		#region abstract methods

        public override string PortName { get; set; }

        /// <summary>
        /// Joins the command and the optional data into one array. For example, 3 command bytes and
        /// 2 data bytes make 5 bytes, with the data starting at index 3. Throws Busy unless IsOpen,
        /// and FailArguments for a null command.
        /// </summary>
        public virtual void SendCommand(byte[] command, byte[] data, bool sendToBuffer)
		{
			if (IsOpen)
			{
				var dataPos = 0;
				if (command == null)
				{
					throw new PrinterException(StatusCode.FailArguments);
				}
				int commandLenght = command.Length;
				if (data != null)
				{
					dataPos = data.Length;
				}
				int fullLenght = commandLenght + dataPos;
				var fullBuffer = new byte[fullLenght];
				command.CopyTo(fullBuffer, 0);
				if (dataPos > 0)
				{
					data.CopyTo(fullBuffer, commandLenght);
				}
				if (sendToBuffer)
				{
					WriteToBuffer(fullBuffer, fullLenght);
				}
				else
				{
					// write to real printer
					if (AccumulatingStringBuffer.Count > 0)
					{
						// Prints queued items first (without a cut), then flushes the byte buffer,
						// so output keeps the order in which it was produced.
						SendString(String.Empty, 0, false, false);
					}
					WriteBuffer();
					WriteToPrinter(fullBuffer, fullLenght);
				}
			}
			else
			{
				throw new PrinterException(StatusCode.Busy);
			}
		}
		/// <summary>
		/// Sends the buffered bytes as one raw job. If WriteToPrinter throws, the buffer is not
		/// cleared.
		/// </summary>
		public void WriteBuffer()
		{
			if (IsOpen)
			{
				if (accumulatingBuffer.Length > 0)
				{
					WriteToPrinter(accumulatingBuffer, accumulatingBuffer.Length);
					accumulatingBuffer = new byte[0];
				}
			}
			else
			{
				throw new PrinterException(StatusCode.Busy);
			}
		}
		/// <summary>
		/// Refuses to open unless a fresh refresh finds the printer Ready, clearing ModelName in
		/// that case. It then resets ExitEvent so the polling loop keeps waiting, or replaces the
		/// event if its handle was closed.
		/// </summary>
		public override void Open()
		{
			RefreshPrinterState(PrinterState);
			if (PrinterState != PrinterState.Ready)
			{
			    ModelName = String.Empty;
				var printerNotReady = new PrinterException(StatusCode.PrinterNotReady);
				throw printerNotReady;
			}
			if (!ExitEvent.SafeWaitHandle.IsClosed)
			{
				ExitEvent.Reset();
			}
			else
			{
				ExitEvent = new ManualResetEvent(false);
			}
		}

		/// <summary>
		/// Takes a fresh snapshot through GetSystemPrinter. An empty snapshot DriverName, for
		/// example when the lookup returned null, leaves the current state untouched. Otherwise
		/// each difference sets the matching Call…Event flag, with errors flagged only when the new
		/// type is not Norm, and every field is copied.
		/// </summary>
		public override void RefreshPrinterState(PrinterState state)
		{
			var installedPrinter = new WindowsPrinter(GetSystemPrinter());
            if (installedPrinter == null || string.IsNullOrEmpty(installedPrinter.DriverName))
            {
                return;
            }
			if (PrinterState != installedPrinter.PrinterState)
			{
				CallPrinterStateChangedEvent = true;
			}
			if (CoverState != installedPrinter.CoverState)
			{
				CallCoverStateChangedEvent = true;
			}
			if (ErrorType != installedPrinter.ErrorType && installedPrinter.ErrorType != ErrorType.Norm)
			{
				CallErrorEvent = true;
			}
			if (PaperSensorState != installedPrinter.PaperSensorState)
			{
				CallPaperSensorStateChangedEvent = true;
			}
			// Copying PrinterName lets subclasses that match by driver and port learn the queue
			// name that printing later uses.
			PrinterName = installedPrinter.PrinterName;
			PortName = installedPrinter.PortName;
			ModelName = installedPrinter.ModelName;
			ErrorType = installedPrinter.ErrorType;
			PaperSensorState = installedPrinter.PaperSensorState;
			CoverState = installedPrinter.CoverState;
			PrinterStateDesc = installedPrinter.PrinterStateDesc;
			ErrorState = installedPrinter.ErrorState;
			// In a fully healthy state, a PrinterStatusChecking event is logged only after five
			// minutes have passed since the last one. It is also logged only when a last printer
			// event exists and is of another kind, so healthy refreshes do not flood the log.
			if (installedPrinter.PrinterState == PrinterState.Ready &&
				PrinterState == PrinterState.Ready &&
				ErrorType == ErrorType.Norm &&
				PaperSensorState == PaperSensorState.None &&
				CoverState == CoverState.Norm &&
				ErrorState == PrintQueueStatus.None &&
				DateTime.Now - _lastStatusChecking > TimeSpan.FromMinutes(5)
				)
			{
				var lastEvent = EventManager.GetLastEvent(EventSource.Printer);
				if (lastEvent != null && lastEvent.EventID != (int)EventCode.PrinterStatusChecking)
				{
					_lastStatusChecking = DateTime.Now;
					EventManager.AddToEventLog(EventSource.Printer, EventCode.PrinterStatusChecking);
				}
			}
			// The base receives the snapshot's state, not the state argument.
			base.RefreshPrinterState(installedPrinter.PrinterState);
		}

		/// <summary>
		/// Looks up the printer by name. The subclasses shown override this to match by driver name
		/// and port instead.
		/// </summary>
		protected virtual IInstalledPrinter GetSystemPrinter()
		{
			return InstalledPrinter.GetPrinter(PrinterName);
		}

		public override bool Identify()
		{
			RefreshPrinterState(PrinterState);
			return PrinterState == PrinterState.Ready;
		}
		/// <summary>
		/// Tabs become three spaces. With UseCommands, the text is converted from UTF-16 to
		/// Encoding, buffered as raw bytes, and lineFeed is ignored. Otherwise it is split at
		/// Environment.NewLine; for example, "A\r\nB" with lineFeed queues A, a newline, B and a
		/// newline, with runs bold when FontSettings.Bold is set.
		/// </summary>
		public override void PrintText(String text, bool lineFeed)
		{
			text = text.Replace("\t", "   ");
			var pos = 0;
			var pos2 = 0;
			var s = String.Empty;
			if (UseCommands)
			{
				Encoding unicode = Encoding.Unicode;
				byte[] unicodeBytes = unicode.GetBytes(text);
				byte[] asciiBytes = Encoding.Convert(unicode, Encoding, unicodeBytes);
				SendCommand(asciiBytes, null);
			}
			else
			{
				while ((pos2 = text.IndexOf(Environment.NewLine, pos, StringComparison.Ordinal)) != -1)
				{
					s = text.Substring(pos, pos2 - pos);
					pos = pos2 + 2;
					if (s != string.Empty)
					{
						SendString(s, FontSettings.Bold ? 1 : 0);
					}
					SendString(Environment.NewLine, true);
				}
				s = text.Substring(pos, text.Length - pos);
				if (s != string.Empty)
				{
					SendString(s, FontSettings.Bold ? 1 : 0);
				}
				if (lineFeed)
				{
					SendString(Environment.NewLine, true);
				}
			}
		}
		/// <summary>
		/// Does nothing unless Ready. With UseCommands, the ASCII text is prefixed with its length
		/// and sent after a fixed 3-byte command, so "AB12" becomes {4,'A','B','1','2'}. Without
		/// commands, a barcode image is queued only when PrinterTextAsImage is set.
		/// </summary>
		public override void PrintBarcode(string text)
		{
			if (PrinterState != PrinterState.Ready)
			{
				return;
			}
			if (UseCommands)
			{
				var buffer = Encoding.ASCII.GetBytes(text);
				var data = new byte[buffer.Length + 1];
				var i = 1;
				foreach (byte b in buffer)
				{
					data[i] = b;
					i++;
				}
				data[0] = (byte)(data.Length - 1);
				SendCommand(new byte[] { 27, 107, 72 }, data);
			}
			else
			{
				if (PrinterTextAsImage)
				{
					// Text of 18 characters or fewer made only of digits and capitals uses the
					// argument 0.4, other text of that length uses 0.35, and longer text uses
					// 0.15. Empty text passes the All test and takes 0.4.
					if (text.All(c => char.IsDigit(c) || char.IsUpper(c)) && text.Length <= 18)
					PrintImage(Code128Rendering.GetBarcode128AsImage(
						text, true, AlignType.Center, System.Drawing.RotateFlipType.Rotate90FlipNone, 0.4f, _maxWidth));
                    else if (text.Length <= 18)
                        PrintImage(Code128Rendering.GetBarcode128AsImage(
                           text, true, AlignType.Center, System.Drawing
                            .RotateFlipType.Rotate90FlipNone, 0.35f, _maxWidth));
                    else
                        PrintImage(Code128Rendering.GetBarcode128AsImage(
                          text, true, AlignType.Center, System.Drawing
                          .RotateFlipType.Rotate90FlipNone, 0.15f, _maxWidth));
                }
            }
		}

	    /// <summary>
	    /// Centres the QR bitmap and hands it to PrintImage, with no state or mode check here.
	    /// </summary>
	    public override void PrintQrCode(string text)
		{
			PrintImage(CenterPicture(PrinterHelpers.QrCodeFromText(text)));
		}

	    /// <summary>
	    /// Does nothing unless Ready. With UseCommands and CuttAfterPrint, it feeds the bottom
	    /// padding, sends the cut directly (which flushes the queue and the bytes first), then
	    /// buffers the top padding. Without CuttAfterPrint it only flushes the bytes. Without
	    /// UseCommands, the queue prints as a page that cuts when CuttAfterPrint is set.
	    /// </summary>
	    public override void FullCuttingPaper()
		{
			if (PrinterState != PrinterState.Ready)
			{
				return;
			}
			if (UseCommands)
			{
				if (CuttAfterPrint)
				{
					BottomPaddingFeedPaper();
					SendCommand(CuttCommand, null, false);
					TopPaddingFeedPaper();
				}
				else
				{
					WriteBuffer();
				}
			}
			else
			{
				SendString(String.Empty, false);
			}
		}
		protected override void BottomPaddingFeedPaper()
		{
			// Runs BottomPadding + 1 times: a buffered line break with UseCommands, otherwise an
			// unbuffered print.
			for (int i = 0; i <= BottomPadding; i++)
			{
				if (UseCommands)
				{
					PrintText(Environment.NewLine, false);
				}
				else
				{
					SendString(string.Empty, false);
				}
			}
		}
		protected override void TopPaddingFeedPaper()
		{
			// Runs TopPadding + 1 times: a buffered line break with UseCommands, otherwise an
			// unbuffered print.
			for (int i = 0; i <= TopPadding; i++)
			{
				if (UseCommands)
				{
					PrintText(Environment.NewLine, false);
				}
				else
				{
					SendString(string.Empty, false);
				}
			}
		}
		#endregion

		#region printers (wrap with platform invoke)
		/// <summary>
		/// Acts only while Ready. It signals ExitEvent and joins a live thread held in
		/// statusCodeThread, writes leftover raw bytes, then resets states and identity strings.
		/// Queued text and images are not printed.
		/// </summary>
		public override void Dispose()
		{
			if (IsOpen)
			{
				if (statusCodeThread != null && statusCodeThread.IsAlive)
				{
					ExitEvent.Set();
					statusCodeThread.Join();
					statusCodeThread = null;
				}
				if (accumulatingBuffer.Length > 0)
				{
					WriteToPrinter(accumulatingBuffer, accumulatingBuffer.Length);
				}
				accumulatingBuffer = new byte[0];
				SetDefaultPrinterStates();
				FirmwareVersion = string.Empty;
				ManufacturerName = string.Empty;
				SerialNumber = string.Empty;
				ModelName = string.Empty;
			}
		}
		/// <summary>
		/// Sends the bytes as one RAW spooler document: it copies them to unmanaged memory, then
		/// opens the printer, starts the doc and page, writes, ends the page and doc, and closes.
		/// Each end call runs only after its start succeeded. A count of 0 returns false, and any
		/// other failure is logged and thrown as FailCommand.
		/// </summary>
		protected bool WriteToPrinter(byte[] buffer, int count)
		{
			var success = false;
			if (count == 0)
			{
				return false;
			}
			try
			{
				IntPtr printerHandle;
				var docInfo = new Win32.DOCINFOA();
				docInfo.pDocName = "Garvifen RAW Document";
				docInfo.pDataType = "RAW";
				IntPtr ptrUnmanagedBytes = Marshal.AllocHGlobal(count);
				Marshal.Copy(buffer, 0, ptrUnmanagedBytes, count);
				// Normalize puts the name in Unicode form C before it is passed to OpenPrinter.
				if (Win32.OpenPrinter(PrinterName.Normalize(), out printerHandle, IntPtr.Zero))
				{
					if (Win32.StartDocPrinter(printerHandle, 1, docInfo))
					{
						if (Win32.StartPagePrinter(printerHandle))
						{
							int written;
							success = Win32.WritePrinter(printerHandle, ptrUnmanagedBytes, count, out written);
							Win32.EndPagePrinter(printerHandle);
						}
						Win32.EndDocPrinter(printerHandle);
					}
					Win32.ClosePrinter(printerHandle);
				}
				Marshal.FreeHGlobal(ptrUnmanagedBytes);
				if (!success)
				{
					throw new PrinterException(StatusCode.FailCommand);
				}
			}
			catch (Exception exception)
			{
			    Log.Info("При печати возникла ошибка", exception);
				throw new PrinterException(StatusCode.FailCommand);
			}
			return success;
		}
		/// <summary>
		/// Appends by allocating an array of the old length plus count and copying both in. For
		/// example, 3 buffered bytes plus a 2-byte command give 5 bytes.
		/// </summary>
		protected void WriteToBuffer(byte[] buffer, int count)
		{
			var fullbuf = new byte[accumulatingBuffer.Length + count];
			if (accumulatingBuffer.Length > 0)
			{
				accumulatingBuffer.CopyTo(fullbuf, 0);
			}
			if (buffer.Length > 0)
			{
				buffer.CopyTo(fullbuf, accumulatingBuffer.Length);
			}
			accumulatingBuffer = fullbuf;
		}
		#endregion

		#region status
		/// <summary>
		/// Ignores asb. It refreshes from the spooler, logs when the printer is no longer Ready,
		/// calls CallEvents for the flagged changes, and reports readiness.
		/// </summary>
		protected override bool ReadStatus(byte[] asb)
		{
			RefreshPrinterState(PrinterState);
			if (PrinterState != PrinterState.Ready)
			{
				Log.Error("Принтер перестал обнаруживаться");
			}
			CallEvents();
			return PrinterState == PrinterState.Ready;
		}
		#endregion
		#endregion
		#endregion
	}
}
