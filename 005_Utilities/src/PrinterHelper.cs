/*
 * Empties the print queues on this machine through two Windows interfaces in turn.
 * ClearAllPrintQueues first asks WMI to cancel all jobs of every Win32_Printer. It then purges
 * every local and shared queue through System.Printing's PrintServer. Each printer is handled in
 * its own try block, so one failing printer does not stop the rest, and the result for each
 * printer is logged.
 */
using log4net;
using System;
using System.Management;
using System.Printing;

namespace Utilities
{
    public static class PrinterHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger("PrinterHelper");

        /// <summary>
        /// Очистить все очереди печати
        /// </summary>
        public static void ClearAllPrintQueues()
        {
            try
            {
                // ClearPrintQueuesWithWMI logs its own errors and does not rethrow. The catch
                // below is therefore reached only when the PrintServer pass throws, and that pass
                // is then run a second time.
                ClearPrintQueuesWithWMI();
                ClearPrintQueuesWithPrintServer();
            }
            catch
            {
                // A failure in this second run is not caught and leaves ClearAllPrintQueues as an
                // InvalidOperationException.
                ClearPrintQueuesWithPrintServer();
            }            
        }

        /// <summary>
        /// выполняет очистку очередей печати для всех локальных и общих принтеров, установленных в системе.
        /// </summary>
        private static void ClearPrintQueuesWithPrintServer()
        {            

            try
            {
                // Создаем новый объект PrintServer, который соединяется с локальным сервером печати
                using (var server = new PrintServer())
                {
                    // Получаем все доступные принтеры
                    var printQueues = server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Shared });

                    // Проходим по каждому принтеру и очищаем его очередь печати
                    foreach (var printQueue in printQueues)
                    {
                        try
                        {
                            // Purge removes every job in the queue; a failure here is only logged,
                            // and the loop moves on to the next printer.
                            printQueue.Purge();

                            Logger.Info($"Чергу принтера '{printQueue.Name}' очищено.");
                        }
                        catch (Exception ex)
                        {
                            Logger.Error($"Не вдалося очистити чергу принтера '{printQueue.Name}': {ex.Message}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures in opening the server or listing the queues are wrapped, with the
                // original kept as the inner exception.
                throw new InvalidOperationException("Помилка при роботі з PrintServer: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Очищает очередь печати с помощью WMI
        /// </summary>
        private static void ClearPrintQueuesWithWMI()
        {
            try
            {
                // CancelAllJobs is invoked without arguments on each printer the query returns.
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
                {
                    using (var printers = searcher.Get())
                    {
                        foreach (ManagementObject printer in printers)
                        {
                            try
                            {
                                // Вызываем метод очистки очереди печати для каждого принтера
                                printer.InvokeMethod("CancelAllJobs", null);
                                Logger.Info($"Чергу принтера '{printer["Name"]}' очищено.");
                            }
                            catch (Exception ex)
                            {
                                Logger.Error($"Не вдалося очистити чергу принтера '{printer["Name"]}': {ex.Message}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the PrintServer pass, WMI errors are only logged, so ClearAllPrintQueues
                // always goes on to the PrintServer pass.
                Logger.Error("Помилка при роботі з WMI: " + ex.Message);
            }
        }
    }
}
