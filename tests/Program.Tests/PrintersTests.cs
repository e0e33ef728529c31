using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Garvifen.BusinessObjects.Printers;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Printers.Other;
using Printers.PrinterTypes;
using Printers.Printers.Winspu;
using PrintersManager;
using SettingsConfig;
using Utilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Printers come from PrinterFactory as the kiosk searches them, on print queues of the
    /// stand-in spooler; the device end keeps the RAW documents it gets.
    /// </summary>
    public class PrintersTests
    {
        private const string Template =
            "<check>Квитанція № %receipt%\r\n<b>Рахунок: %account%</b>\r\nСума: %amount% грн\r\n</check>";

        private readonly string _printerName = "Kiosk-" + Guid.NewGuid().ToString("N");
        public PrintersTests()
        {
            Fake.Shared(() => new SettingsManager { Settings = new Settings() });
        }

        /// <summary>
        /// Installs the printer queue, configures it as the kiosk's printer driven by commands
        /// without a cut (the cut's paper feed goes through System.Drawing printing, which Mono
        /// hands to CUPS), and searches printers.
        /// </summary>
        internal static List<IPrinter> SearchPrinters(string printerName, PrintQueueStatus status)
        {
            var queue = new LocalPrintServer().InstallPrintQueue(printerName, "Generic / Text Only", new[] { "USB001" }, "WinPrint", PrintQueueAttributes.None);
            queue.QueueStatus = status;
            DependencyManager.Resolve<SettingsManager>().Settings.PrintersSettings.Printers = new System.Collections.ObjectModel.ObservableCollection<PrinterTypeSettings>
            {
                new PrinterTypeSettings { Type = "WindowsPrinter", Name = printerName, UseCommands = true, CutAfterPrint = false, Encoding = "windows-1251" }
            };
            // Off the test's synchronization context, which would wait for the operation that
            // posts SearchEnded.
            return Task.Run(() => new PrinterFactory().SearchPrinters().ToList()).Result;
        }

        internal static string Received(string printerName)
        {
            return Encoding.GetEncoding(1251).GetString(Win32.GetDocuments(printerName).SelectMany(d => d).ToArray());
        }

        [Fact]
        public void ReceiptForAPaymentCarriesItsFieldsWhereTheTemplatePutsThem()
        {
            var printers = SearchPrinters(_printerName, PrintQueueStatus.None);
            var payment = new StringDictionary { { "receipt", "000417" }, { "account", "380501234567" }, { "amount", "150.00" } };

            new CheckPrint().PrintCheck(printers, Template, payment, true);

            var lines = Received(_printerName).Split('\n').Select(l => l.Trim('\r', '\0')).ToList();
            Assert.Contains("Квитанція № 000417", lines);
            Assert.Contains("Рахунок: 380501234567", lines);
            Assert.Contains("Сума: 150.00 грн", lines);
        }

        [Fact]
        public void ConditionInALoopThatHoldsOnALaterPassKeepsItsLineBreak()
        {
            var printers = SearchPrinters(_printerName, PrintQueueStatus.None);
            const string template = "<check><for start_value=\"1\" end_value=\"3\"><is_equal value1=\"%paid[i]%\" value2=\"1\">%row[i]%</is_equal>\r\n</for>Разом</check>";
            var rows = new StringDictionary { { "paid1", "0" }, { "row1", "Рядок 1" }, { "paid2", "1" }, { "row2", "Рядок 2" } };

            new CheckPrint().PrintCheck(printers, template, rows, true);

            var lines = Received(_printerName).Split('\n').Select(l => l.Trim('\r', '\0')).ToList();
            Assert.Contains("Рядок 2", lines);
            Assert.Contains("Разом", lines);
            Assert.DoesNotContain(lines, l => l.Contains("Рядок 1"));
        }

        [Fact]
        public void PrinterOutOfPaperAtSearchIsNotHandedOut()
        {
            Assert.Empty(SearchPrinters(_printerName, PrintQueueStatus.PaperOut));
        }

        [Fact]
        public void PrinterThatRunsOutOfPaperRefusesTheReceipt()
        {
            var printer = SearchPrinters(_printerName, PrintQueueStatus.None).Single();
            new LocalPrintServer().GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local })
                .Single(q => q.Name == _printerName).QueueStatus = PrintQueueStatus.PaperOut;

            // The status poll reads the spooler again.
            printer.RefreshPrinterState(printer.PrinterState);

            Assert.Equal(PrinterState.Error, printer.PrinterState);
            Assert.True((printer.PaperSensorState & PaperSensorState.PaperEnd) > 0);
            Assert.Throws<InvalidOperationException>(() =>
                new CheckPrint().PrintCheck(new List<IPrinter> { printer }, Template, new StringDictionary(), true));
            Assert.Empty(Win32.GetDocuments(_printerName));
        }

        [Fact]
        public void WinspuClosedAfterItsCableIsPulledStopsItsStatusThread()
        {
            // Off the test's synchronization context, which would wait for the operation that the
            // printer starts for its events.
            var printer = Task.Run(() => new Winspu("usb")).Result;
            printer.Open();
            printer.Init();
            var statusThread = (Thread)typeof(Winspu).GetField("statusCodeThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(printer);
            // The cable is pulled: the device no longer reports open.
            printer.printer.ClosePort();

            printer.Close();

            // A thread left running would next wait on the closed exit event and end the process.
            Assert.False(statusThread.IsAlive);
        }

        [Fact]
        public void TextWithOneLineBreakPrintedAsImageDrawsBothLines()
        {
            var printer = Task.Run(() => new Winspu("usb")).Result;
            printer.Open();
            printer.Init();
            Assert.True(SpinWait.SpinUntil(() => printer.PrinterState == PrinterState.Ready, 5000));
            printer.PrinterTextAsImage = true;
            var sent = ((USBPrinter)printer.printer).Sent;

            printer.PrintTextAsImage("A" + Environment.NewLine + "B", false);
            printer.PrintImage();
            var oneText = sent.Last(c => c[0] == 29 && c[1] == 118);
            printer.PrintTextAsImage("A" + Environment.NewLine, false);
            printer.PrintTextAsImage("B" + Environment.NewLine, false);
            printer.PrintImage();
            var lineByLine = sent.Last(c => c[0] == 29 && c[1] == 118);
            printer.Close();

            // The raster image of the two lines is the one that printing them line by line gives.
            Assert.Equal(lineByLine, oneText);
        }
    }
}
