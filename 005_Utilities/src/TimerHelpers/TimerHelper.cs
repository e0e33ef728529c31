using System.Timers;

namespace Utilities.TimerHelpers
{
    /// <summary>
    /// Starts and stops the System.Timers timers that screens keep in fields.
    /// </summary>
    public static class TimerHelper
    {
        /// <summary>
        /// Stops a timer already in the field, then puts a started one there that calls handler
        /// after the given seconds (and again every period when autoReset).
        /// </summary>
        public static void StartTimer(ref Timer timer, int seconds, ElapsedEventHandler handler, bool autoReset = true)
        {
            StopTimer(ref timer, handler);
            timer = new Timer(seconds * 1000.0) { AutoReset = autoReset };
            timer.Elapsed += handler;
            timer.Start();
        }

        /// <summary>
        /// Stops and frees the timer in the field and empties the field.
        /// </summary>
        public static void StopTimer(ref Timer timer, ElapsedEventHandler handler)
        {
            if (timer == null)
                return;
            timer.Stop();
            timer.Elapsed -= handler;
            timer.Dispose();
            timer = null;
        }

        /// <summary>
        /// Starts the timer anew; with no seconds given it is only stopped.
        /// </summary>
        public static void ResetTimer(ref Timer timer, int? seconds, ElapsedEventHandler handler, bool autoReset = true)
        {
            if (seconds.HasValue)
                StartTimer(ref timer, seconds.Value, handler, autoReset);
            else
                StopTimer(ref timer, handler);
        }
    }
}
