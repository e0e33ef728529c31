/*
 * Matches the spooler queue in the same way, using its own driver name or a fallback driver, and
 * cuts with PrinterCommands.ESC_O. An empty Port accepts a printer on any port.
 */
using System.Linq;
using Interfaces.Printers;
using Printers.Other;

namespace PrintersManager.Printers.WindowsPrinters
{
	public class Unisystem : WindowsPrinter
	{
		private const string StandartWinDriverName = "Generic / Text Only";
		public Unisystem()
		{
			DriverName = "Kiosk Thermal Printer KP-312";
		}

		public override byte[] CuttCommand
		{
			get { return PrinterCommands.ESC_O; }
		}

		protected override IInstalledPrinter GetSystemPrinter()
		{
			return InstalledPrinter.GetList().FirstOrDefault(
				o => (o.DriverName == DriverName || o.DriverName == StandartWinDriverName) && (string.IsNullOrEmpty(Port) || Port == o.PortName));
		}
	}
}
