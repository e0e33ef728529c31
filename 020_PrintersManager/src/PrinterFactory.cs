/*
 * Builds the configured printers. SearchPrinters clears all print queues and then walks the
 * printer settings lazily. For each entry it finds a concrete IPrinter class in this assembly
 * whose name equals the PrinterType enum name, constructs it, opens it and copies the settings
 * onto it. Because SearchPrinters is an iterator, nothing runs until the result is enumerated.
 * SearchEnded is posted only after every setting has been processed, through the synchronization
 * context that AsyncOperationManager captures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using Interfaces.Printers;
using log4net;
using Garvifen.BusinessObjects.Printers;
using PrintersManager.Printers.WindowsPrinters;
using SettingsConfig;
using SettingsConfig.Annotations;
using Utilities;

namespace PrintersManager
{
    internal class PrinterFactory : IPrinterFactory
    {
        protected readonly ILog Logger = LogManager.GetLogger("PrinterFactoryNew");

        [CanBeNull]
        protected IPrinter GetPrinter(PrinterType printerType, string port = null, string printerName = null)
        {
            try
            {
                // The class is matched by its exact name against the enum value's name. It must
                // implement IPrinter directly or by inheritance, and it must not be abstract.
                foreach (var type in Assembly.GetExecutingAssembly().GetTypes().Where(type => type.GetInterfaces().Contains(typeof(IPrinter)) && !type.IsAbstract && type.Name == printerType.ToString()))
                {
                    try
                    {
                        Logger.InfoFormat("Поиск принтера...{0}", printerType);

                        IPrinter printer;
                        // The constructor argument depends on the class. WindowsPrinter itself
                        // takes the printer name. Its subclasses take no argument. All other
                        // printers take the port name.
                        if (type == typeof(WindowsPrinter))
                        {
                            printer = Activator.CreateInstance(type, printerName) as IPrinter;
                        }
                        else if (type.IsSubclassOf(typeof(WindowsPrinter)))
                        {
                            printer = Activator.CreateInstance(type) as IPrinter;
                        }
                        else
                        {
                            printer = Activator.CreateInstance(type, port) as IPrinter;
                        }

                        if (printer == null)
                        {
                            Logger.InfoFormat("Принтер {0} не найден", type.Name);
                            continue;
                        }

                        // Open is what really finds the device. If it throws, the error is logged,
                        // the next matching type is tried, and null is returned when nothing
                        // opens.
                        printer.Open();

                        Logger.InfoFormat("Принтер найден. Производитель: {0}. Модель: {1}. Серийный номер: {2}. Версия встроенного ПО: {3}. Подключен на {4}", printer.ManufacturerName, printer.ModelName, printer.SerialNumber, printer.FirmwareVersion, printer.PortName);

                        return printer;
                    }
                    catch (PrinterException pe)
                    {
                        Logger.InfoFormat("Принтер {0} не найден ({1})", type.Name, pe.StatusCode);
                    }
                    catch (Exception ex)
                    {
                        Logger.InfoFormat("Ошибка при определении принтера {0} ({1})", type.Name, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка при определении принтеров", ex);
            }

            return null;
        }

        public event EventHandler SearchEnded;

        /// <summary>
        /// The settings are resolved again on every access, so changes made by SettingsManager are
        /// seen on the next search.
        /// </summary>
        protected SettingsConfig.Settings Settings
        {
            get { return DependencyManager.Resolve<SettingsManager>().Settings; }
        }

        private void ApplySettings(IPrinter printer, PrinterTypeSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            printer.CuttAfterPrint = settings.CutAfterPrint;
            printer.PrinterTextAsImage = settings.PrintAsImage;
            printer.CheckStatus = settings.CheckStatus;
            printer.FontSettings.CharSize = settings.CharSize;
            printer.BarcodeType = settings.BarcodeType;
            printer.PrinterMarginLeft = settings.PrinterMarginLeft;
            printer.PrinterMarginRight = settings.PrinterMarginRight;

            // UseCommands and the encoding apply only to a plain WindowsPrinter, not to its
            // subclasses. An empty encoding name leaves the printer's default encoding in place.
            if (printer is WindowsPrinter && !printer.GetType().IsSubclassOf(typeof(WindowsPrinter)))
            {
                ((IWindowsPrinter)printer).UseCommands = settings.UseCommands;

                if (!string.IsNullOrEmpty(settings.Encoding))
                {
                    ((IPrinterFont)printer).DefaultEncoding = Encoding.GetEncoding(settings.Encoding);
                }
            }
        }

        [CanBeNull]
        public IEnumerable<IPrinter> SearchPrinters()
        {
            Logger.Debug("Определение принтеров...");

            // The queues are cleared when enumeration starts, before any printer is opened.
            PrinterHelper.ClearAllPrintQueues();

            foreach (var printerSetting in Settings.PrintersSettings.Printers)
            {
                // Entries that give no printer are skipped, so the sequence can be shorter than
                // the settings list or empty.
                var printer = GetPrinterBySettings(printerSetting);

                if (printer == null)
                {
                    continue;
                }

                yield return printer;
            }

            // This is reached only when the caller enumerates to the end. If enumeration stops
            // early, no SearchEnded event is raised.
            AsyncOperationManager.CreateOperation(null).Post(SearchCompletedCallback, null);
        }

        private void SearchCompletedCallback(object sender)
        {
            if (SearchEnded != null)
            {
                SearchEnded(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Получить принтер по настройкам
        /// </summary>
        /// <param name="settings">Настройки принтера</param>
        private IPrinter GetPrinterBySettings(PrinterTypeSettings settings = null)
        {
            // A missing entry, or one set to PrinterType.None, yields no printer and logs nothing.
            if (settings == null || settings.PrinterType == PrinterType.None)
            {
                return null;
            }

            var printerType = settings.PrinterType;
            var port = settings.PortName;
            var printerName = settings.Name;
            var printer = GetPrinter(printerType, port, printerName);

            if (printer != null)
            {
                ApplySettings(printer, settings);
            }

            return printer;
        }
    }
}
