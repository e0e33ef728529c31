using System;
using Interfaces.Authorizer;
using Interfaces.DB;
using log4net;

namespace AuthorizeLocker
{
    /// <summary>
    /// Service-menu log-in lock kept in the event log: after MaxFailedAttempts failed log-ins the menu is locked, each
    /// further lock within two hours lasting longer; a remote unlock (its duration in minutes) lifts it.
    /// </summary>
    public class Authorizer : IAuthorizer
    {
        public const int MaxFailedAttempts = 3;

        /// <summary>
        /// Lock number n lasts n times this long.
        /// </summary>
        public static readonly TimeSpan LockStep = TimeSpan.FromMinutes(15);

        /// <summary>
        /// How far back failed attempts and locks count (the event log queries look two hours back).
        /// </summary>
        private static readonly TimeSpan Window = TimeSpan.FromMinutes(120);

        private static readonly ILog Log = LogManager.GetLogger("Authorizer");
        private readonly IDBAuthorizeManager _db;

        public Authorizer(IDBAuthorizeManager db)
        {
            _db = db;
        }

        public bool IsUnlocked
        {
            get
            {
                var unlock = _db.GetLastUnlocker();
                return unlock != null && DateTime.Now < unlock.TimeOccured.AddMinutes(unlock.Duration);
            }
        }

        public DateTime BlockedTo
        {
            get
            {
                var locker = _db.GetLastLocker();
                return locker == null ? DateTime.MinValue : locker.TimeOccured + LockDuration(locker.Number);
            }
        }

        public bool IsLoginLocked()
        {
            var locker = _db.GetLastLocker();
            if (locker == null || IsUnlockedAfter(locker.TimeOccured))
                return false;
            return DateTime.Now < locker.TimeOccured + LockDuration(locker.Number);
        }

        public bool Login(Func<bool> authenticate, string login)
        {
            if (IsLoginLocked())
                return false;
            if (authenticate())
                return true;

            _db.SaveAttempt(login);
            var locker = _db.GetLastLocker();
            var unlock = _db.GetLastUnlocker();
            var countFrom = DateTime.Now - Window;
            if (locker != null && locker.TimeOccured > countFrom)
                countFrom = locker.TimeOccured;
            if (unlock != null && unlock.TimeOccured > countFrom)
                countFrom = unlock.TimeOccured;

            if (!IsUnlocked && _db.GetFailedAttempts(countFrom) >= MaxFailedAttempts)
            {
                var number = locker == null || IsUnlockedAfter(locker.TimeOccured) ? 1 : locker.Number + 1;
                _db.CreateLock(number);
                Log.Warn("Вхід до сервісного меню заблоковано (блокування " + number + ") після невдалих спроб, останній логін: " + login);
            }
            return false;
        }

        private bool IsUnlockedAfter(DateTime time)
        {
            var unlock = _db.GetLastUnlocker();
            return unlock != null && unlock.TimeOccured >= time;
        }

        private static TimeSpan LockDuration(int number)
        {
            return TimeSpan.FromTicks(LockStep.Ticks * Math.Max(1, number));
        }
    }
}
