using System;

namespace Utilities
{
    /// <summary>
    /// The terminal's working hours (local time). Without them the terminal works around the
    /// clock and no time is corrected.
    /// </summary>
    public static class TerminalWorkScheduleHelper
    {
        public static TimeSpan? WorkFrom { get; set; }

        public static TimeSpan? WorkTo { get; set; }

        /// <summary>
        /// A pay open time (UTC) that falls outside the working hours is moved to the start of the
        /// next working period.
        /// </summary>
        public static DateTime CorrectionPayOpenTimeAccordingToTerminalSchedule(DateTime openTimeUtc)
        {
            if (WorkFrom == null || WorkTo == null)
                return openTimeUtc;

            var local = openTimeUtc.ToLocalTime();
            var time = local.TimeOfDay;
            var inside = WorkFrom <= WorkTo
                ? time >= WorkFrom && time < WorkTo
                : time >= WorkFrom || time < WorkTo;
            if (inside)
                return openTimeUtc;

            var start = local.Date + WorkFrom.Value;
            if (start < local)
                start = start.AddDays(1);
            return start.ToUniversalTime();
        }
    }
}
