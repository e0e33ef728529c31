using System;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Общие вычисления диспетчера: время суток в секундах, уникальные идентификаторы терминала.
    /// </summary>
    public static class DispatcherCommon
    {
        private static readonly DateTime IdEpoch = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private const long IdTimeRange = 1000000000000L;
        private static readonly object IdLock = new object();
        private static long _lastIdTime;
        private const string Base36Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Число секунд от начала суток до времени value.
        /// </summary>
        public static int GetSeconds(this DateTime value)
        {
            return (int)value.TimeOfDay.TotalSeconds;
        }

        /// <summary>
        /// Уникальный идентификатор (платежа, блокировки, кассеты) терминала kioskId: номер терминала,
        /// за ним миллисекунды от 2020 года. Идентификаторы одного процесса строго возрастают, поэтому
        /// новый идентификатор (isNewCassette) никогда не повторяет выданный ранее.
        /// </summary>
        public static long GetUniqueId(long kioskId, bool isNewCassette = false)
        {
            lock (IdLock)
            {
                long time = (long)(DateTime.UtcNow - IdEpoch).TotalMilliseconds;
                _lastIdTime = time > _lastIdTime ? time : _lastIdTime + 1;
                return kioskId * IdTimeRange + _lastIdTime % IdTimeRange;
            }
        }

        /// <summary>
        /// Запись числа в системе счисления по основанию 36 (цифры и латинские буквы).
        /// </summary>
        public static string EncodeToBase36(long value)
        {
            if (value == 0) return "0";
            bool negative = value < 0;
            ulong rest = negative ? (ulong)(-(value + 1)) + 1 : (ulong)value;
            var chars = new System.Text.StringBuilder();
            while (rest > 0)
            {
                chars.Insert(0, Base36Digits[(int)(rest % 36)]);
                rest /= 36;
            }
            return negative ? "-" + chars : chars.ToString();
        }
    }
}
