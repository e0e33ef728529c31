using System;

namespace Interfaces.Repository
{
    public class CacheObject
    {
        private object _value;

        public CacheObject(object value, int lifeTime)
        {
            // Must come before Value, whose setter reads LifeTime to compute the expiry.
            LifeTime = lifeTime;
            Value = value;
        }

        public DateTime TimeStamp { get; private set; }

        public int LifeTime { get; private set; }

        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // TimeStamp is the expiry, not the write time: LifeTime 5 written at 10:00 gives
                // 10:05, and every write restarts it.
                TimeStamp = DateTime.Now.AddMinutes(LifeTime);
            }
        }
    }
}
