/*
 * Windows printer variant whose cut command is PrinterCommands.GS_V_0. It finds its spooler queue
 * as the first installed printer that uses its own driver name or a fixed fallback driver, on Port
 * when Port is set.
 */
using System.Linq;
using Interfaces.Printers;
using Printers.Other;

namespace PrintersManager.Printers.WindowsPrinters
{
	public class FujitsuWin32 : WindowsPrinter
	{
		private const string StandartWinDriverName = "Ifcom Thermal Printer";
		public FujitsuWin32()
		{
			DriverName = "I/F-Com Thermal Printer (Bidirectional)";
		}

		public override byte[] CuttCommand
		{
			get { return PrinterCommands.GS_V_0; }
		}

		protected override IInstalledPrinter GetSystemPrinter()
		{
			return InstalledPrinter.GetList().FirstOrDefault(
				o => (o.DriverName == DriverName || o.DriverName == StandartWinDriverName) && (string.IsNullOrEmpty(Port) || Port == o.PortName));
		}
	}
}
