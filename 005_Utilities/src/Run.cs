using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using log4net;

namespace Utilities
{
    /// <summary>
    /// Runs work on background threads or on the UI thread. The UI thread is that of the owner
    /// when it is a DispatcherObject or Dispatcher, else that of the WPF application; with no UI
    /// (service start, tests) the work runs on the calling thread.
    /// </summary>
    public static class Run
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Run));
        private static readonly Dictionary<object, int> Running = new Dictionary<object, int>();
        private static volatile bool _deinitialization;

        /// <summary>
        /// From now on no new background work starts: the program is closing.
        /// </summary>
        public static void SetDeinitialization()
        {
            _deinitialization = true;
        }

        /// <summary>
        /// With maxDegreeOfParallelism above 0, a call is dropped while that many runs of the same
        /// method are already going.
        /// </summary>
        public static void OnBackgroundThread(Action action, int maxDegreeOfParallelism = 0, ThreadPriority priority = ThreadPriority.Normal)
        {
            if (_deinitialization)
                return;
            var key = (object)action.Method;
            lock (Running)
            {
                Running.TryGetValue(key, out var count);
                if (maxDegreeOfParallelism > 0 && count >= maxDegreeOfParallelism)
                    return;
                Running[key] = count + 1;
            }

            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                }
                finally
                {
                    lock (Running)
                    {
                        if (--Running[key] == 0)
                            Running.Remove(key);
                    }
                }
            }) { IsBackground = true, Priority = priority };
            thread.Start();
        }

        /// <summary>
        /// Runs the action once, after the delay, on a thread of its own (so it may run long
        /// whatever the options say).
        /// </summary>
        public static void OnBackgroundThread(Action action, TimeSpan delay, TaskCreationOptions options, ThreadPriority priority = ThreadPriority.Normal)
        {
            Task.Delay(delay).ContinueWith(t => OnBackgroundThread(action, 0, priority));
        }

        public static Task OnBackgroundTask(this Action action, TaskCreationOptions options = TaskCreationOptions.None)
        {
            return Task.Factory.StartNew(action, CancellationToken.None, options, TaskScheduler.Default);
        }

        /// <summary>
        /// As above, with the thread's priority and, where the thread has none yet, its name.
        /// </summary>
        public static Task OnBackgroundTask(this Action action, TaskCreationOptions options, ThreadPriority priority, string threadName)
        {
            return OnBackgroundTask(() =>
            {
                var thread = Thread.CurrentThread;
                if (thread.Name == null && threadName != null)
                    thread.Name = threadName;
                thread.Priority = priority;
                action();
            }, options);
        }

        /// <summary>
        /// Runs the action on a thread of its own; when it throws, it is run again, up to
        /// retryCount more times, a second apart.
        /// </summary>
        public static void OnBackgroundThread(Action action, ThreadPriority priority, int retryCount)
        {
            OnBackgroundThread(() =>
            {
                for (var attempt = 0; ; attempt++)
                {
                    try
                    {
                        action();
                        return;
                    }
                    catch (Exception exception) when (attempt < retryCount)
                    {
                        Logger.Error(exception.Message, exception);
                        Thread.Sleep(1000);
                    }
                }
            }, 0, priority);
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public static void OnUiThread(this object owner, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            var dispatcher = GetDispatcher(owner);
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(priority, action);
        }

        public static void InvokeOnUiThread(object owner, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            OnUiThread(owner, action, priority);
        }

        /// <summary>
        /// Queues the action on the UI thread without waiting.
        /// </summary>
        public static void BeginInvokeOnUiThread(object owner, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            var dispatcher = GetDispatcher(owner);
            if (dispatcher == null)
                action();
            else
                dispatcher.BeginInvoke(priority, action);
        }

        private static Dispatcher GetDispatcher(object owner)
        {
            if (owner is Dispatcher dispatcher)
                return dispatcher;
            if (owner is DispatcherObject dispatcherObject)
                return dispatcherObject.Dispatcher;
            // Application lives in PresentationFramework, which is absent where no UI runs.
            var application = Type.GetType("System.Windows.Application, PresentationFramework", false)
                ?.GetProperty("Current")?.GetValue(null) as DispatcherObject;
            return application?.Dispatcher;
        }
    }
}
