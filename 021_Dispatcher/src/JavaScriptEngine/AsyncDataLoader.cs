using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using log4net;

namespace Dispatcher.JavaScriptEngine
{
    /// <summary>
    /// Loads data off the UI thread and hands the result to a callback on the UI thread. Only the
    /// latest scheduled work reports: a result that a newer SheduleWork has overtaken is dropped,
    /// so a slow old load never replaces newer data.
    /// </summary>
    public class AsyncDataLoader
    {
        private static readonly ILog Logger = LogManager.GetLogger("AsyncDataLoader");

        private int _generation;

        public void SheduleWork<T>(Func<T> work, Action<T> onLoaded)
        {
            var generation = Interlocked.Increment(ref _generation);
            Task.Run(() =>
            {
                T result;
                try
                {
                    result = work();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    result = default(T);
                }

                if (generation != Volatile.Read(ref _generation))
                {
                    return;
                }

                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher == null || dispatcher.CheckAccess())
                {
                    onLoaded(result);
                }
                else
                {
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (generation == Volatile.Read(ref _generation))
                        {
                            onLoaded(result);
                        }
                    }));
                }
            });
        }
    }
}
