/*
 * Raises an event at a wall-clock time that may lie far ahead by chaining single-shot
 * System.Timers.Timer waits of at most MaxDuration each. Start arms the first wait from AlarmTime.
 * Each inner tick in Timer_Elapsed either re-arms for the remaining time or, once AlarmTime is
 * reached, clears Enabled and forwards the tick to Elapsed subscribers.
 */
using System;
using System.Timers;

namespace Utilities
{
    public class LongTimer : IDisposable
    {
        /// <summary>
        /// AutoReset is off, so each wait fires once and StartTimer arms the next one explicitly.
        /// </summary>
        private Timer _timer = new Timer { AutoReset = false, Enabled = false };
        private ElapsedEventHandler _onIntervalElapsed = null;
        private DateTime _alarmTime;

        private readonly TimeSpan MaxDuration = TimeSpan.FromMinutes(60);

        private bool _enabled = false;

        /// <summary>
        /// DateTime при досягненні якого буде викликано <see cref="LongTimer.Elapsed"/>.
        /// </summary>
        public DateTime AlarmTime
        {
            get => _alarmTime;
            set => _alarmTime = value;
        }

        /// <summary>
        /// Стан запуску таймера.
        /// </summary>
        public bool Enabled => _enabled;

        /// <summary>
        /// До закінчення відліку <see cref="LongTimer"/>.
        /// </summary>
        public TimeSpan Interval => AlarmTime - DateTime.Now;

        /// <summary>
        /// Конструктор по замовчуванню.
        /// </summary>
        public LongTimer()
        {
            _timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// Старт таймера.
        /// </summary>
        /// <returns>Стан запуску.</returns>
        public bool Start()
        {
            return _enabled = StartTimer();
        }

        /// <summary>
        /// Зупинка таймера.
        /// </summary>
        public void Stop()
        {
            _timer.Stop();
            _enabled = false;
        }

        public void Dispose()
        {
            _timer.Elapsed -= Timer_Elapsed;
            _timer?.Dispose();
        }

        public event ElapsedEventHandler Elapsed
        {
            add => _onIntervalElapsed += value;
            remove => this._onIntervalElapsed -= value;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A capped wait ended before the alarm, so arm again for what is left, recomputed from
            // the current clock.
            if (_alarmTime > DateTime.Now)
            {
                StartTimer();
                return;
            }
            // Enabled is cleared before handlers run, so a handler that sets a new AlarmTime and
            // calls Start leaves it true.
            _enabled = false;
            _onIntervalElapsed?.Invoke(this, e);
        }

        private bool StartTimer()
        {
            // An alarm at or before now is never armed, so Start reports false and Elapsed is not
            // raised.
            if (_alarmTime <= DateTime.Now)
                return false;

            // For example, an alarm 150 minutes ahead gives waits of 60, 60 and then 30 minutes.
            _timer.Interval = (_alarmTime - DateTime.Now >= MaxDuration ? MaxDuration : _alarmTime - DateTime.Now).TotalMilliseconds;
            _timer.Start();
            return true;
        }
    }

}
