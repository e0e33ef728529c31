using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Context;
using Garvifen.BusinessObjects.SystemEvent;
using log4net;
using Utilities;

namespace Dispatcher.SystemTasks
{
    /// <summary>
    /// Runs the system tasks of the settings (SystemTaskSettings, set in the service menu or by the
    /// server's terminal activities): shutdown at a time or within an interval, sleep, hibernation and
    /// screen-off within an interval, a restart of the program when free memory falls under a limit,
    /// and a restart of the computer when nobody has clicked for a while within an interval.
    /// Times are minutes since midnight. Dispatch reads the settings again; the tasks are checked once a minute.
    /// </summary>
    public static class SystemTaskDispatcher
    {
        private static readonly ILog Logger = LogManager.GetLogger("SystemTaskDispatcher");
        private static readonly object Locker = new object();
        private static readonly Dictionary<SystemEventType, DateTime> LastRun = new Dictionary<SystemEventType, DateTime>();
        private static System.Threading.Timer _timer;
        private static SystemTaskSetting[] _tasks = new SystemTaskSetting[0];
        private static DateTime _lastClick = DateTime.Now;
        private static bool _clickHandlerRegistered;

        public static void Dispatch()
        {
            lock (Locker)
            {
                _tasks = ModuleContext.Settings.SystemTaskSettings?.Settings?.Where(t => t != null && t.IsEnabled).ToArray() ?? new SystemTaskSetting[0];
                LastRun.Clear();
                if (_timer == null)
                    _timer = new System.Threading.Timer(_ => Check(DateTime.Now), null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
            }

            if (!_clickHandlerRegistered && Application.Current != null)
            {
                _clickHandlerRegistered = true;
                Run.OnUiThread(null, () => EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewMouseDownEvent,
                    new MouseButtonEventHandler((s, e) => _lastClick = DateTime.Now), true));
            }

            Logger.Info($"Системні задачі: {string.Join(", ", _tasks.Select(t => t.EventType))}");
        }

        /// <summary>True when minute lies in [begin, end); an interval with end before begin goes over midnight.</summary>
        internal static bool IsInInterval(double begin, double end, double minute)
        {
            return begin <= end ? minute >= begin && minute < end : minute >= begin || minute < end;
        }

        private static double IntervalLength(SystemTaskSetting task)
        {
            return task.EndTime >= task.BeginTime ? task.EndTime - task.BeginTime : 24 * 60 - task.BeginTime + task.EndTime;
        }

        private static void Check(DateTime now)
        {
            SystemTaskSetting[] tasks;
            lock (Locker)
                tasks = _tasks;

            var minute = Math.Floor(now.TimeOfDay.TotalMinutes);
            foreach (var task in tasks)
            {
                try
                {
                    CheckTask(task, now, minute);
                }
                catch (Exception exception)
                {
                    Logger.Error($"Помилка системної задачі {task.EventType}", exception);
                }
            }
        }

        private static void CheckTask(SystemTaskSetting task, DateTime now, double minute)
        {
            var inInterval = IsInInterval(task.BeginTime, task.EndTime, minute);
            switch (task.EventType)
            {
                case SystemEventType.Shutdown:
                    var due = task.EventStartType == SystemEventStartType.Interval || task.ExecutedInSpecifiedTimeInterval
                        ? inInterval
                        : minute == Math.Floor(task.BeginTime);
                    if (due)
                    {
                        Logger.Info("Вимкнення терміналу за розкладом.");
                        DispatcherController.ShutdownDispatcher(ExitReason.PC_SHUTDOWN, true);
                    }
                    break;
                case SystemEventType.Hibernate:
                    if (inInterval && Once(task, now))
                        System.Windows.Forms.Application.SetSuspendState(System.Windows.Forms.PowerState.Suspend, false, false);
                    break;
                case SystemEventType.Hybernate:
                    if (inInterval && Once(task, now))
                        System.Windows.Forms.Application.SetSuspendState(System.Windows.Forms.PowerState.Hibernate, false, false);
                    break;
                case SystemEventType.DisplayOff:
                    if (inInterval && Once(task, now))
                        SendMessage(new IntPtr(HwndBroadcast), WmSysCommand, new IntPtr(ScMonitorPower), new IntPtr(MonitorOff));
                    break;
                case SystemEventType.NotEnoughMemory:
                    // BeginTime is the check period in minutes, Options the limit of free memory in MB.
                    if (task.BeginTime <= 0 || !float.TryParse(task.Options, out var limitMb))
                        break;
                    if (LastRun.TryGetValue(task.EventType, out var last) && (now - last).TotalMinutes < task.BeginTime)
                        break;
                    LastRun[task.EventType] = now;
                    using (var counter = new PerformanceCounter("Memory", "Available MBytes"))
                    {
                        var freeMb = counter.NextValue();
                        if (freeMb < limitMb)
                        {
                            Logger.Warn($"Вільної пам'яті {freeMb} MB, менше ніж {limitMb} MB: перезапуск.");
                            DispatcherController.ShutdownDispatcher(ExitReason.DISPATCHER_RESTART, true);
                        }
                    }
                    break;
                case SystemEventType.RestartOnClicks:
                    // Options is the period in minutes without a click after which the computer restarts.
                    if (inInterval && int.TryParse(task.Options, out var periodMinutes) && (now - _lastClick).TotalMinutes >= periodMinutes)
                    {
                        Logger.Info($"Немає натискань {periodMinutes} хв: перезавантаження.");
                        DispatcherController.ShutdownDispatcher(ExitReason.PC_RESTART, true);
                    }
                    break;
            }
        }

        /// <summary>True the first time in an interval: the task then runs once per interval.</summary>
        private static bool Once(SystemTaskSetting task, DateTime now)
        {
            if (LastRun.TryGetValue(task.EventType, out var last) && (now - last).TotalMinutes < IntervalLength(task))
                return false;
            LastRun[task.EventType] = now;
            return true;
        }

        private const int HwndBroadcast = 0xFFFF;
        private const int WmSysCommand = 0x0112;
        private const int ScMonitorPower = 0xF170;
        private const int MonitorOff = 2;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
