/*
 * Windows printer variant that cuts after every print using PrinterCommands.ENQ. Each state
 * refresh runs the base refresh, waits one second, then buffers ENQ, which throws Busy unless the
 * printer is Ready.
 */
using System.Threading;
using Interfaces.Printers;
using Interfaces.Printers.Enum;

namespace PrintersManager.Printers.WindowsPrinters
{
	public class Zebra : WindowsPrinter
	{

		public Zebra()
		{
			CuttAfterPrint = true;
			PrinterName = Name;
		}

		public override byte[] CuttCommand
		{
			get
			{
				return PrinterCommands.ENQ;
			}
		}

		public override void RefreshPrinterState(PrinterState state)
		{
			base.RefreshPrinterState(state);
			Thread.Sleep(1000);
			SendCommand(PrinterCommands.ENQ, null);
		}
	}
}
