namespace Interfaces.DB
{
    public interface IDBTrafficManager
    {
        /// <summary>
        /// Returns an int, while UpdateTrafficByPeriod takes a long value.
        /// </summary>
        int GetTrafficByPeriod(System.DateTime period);
        void UpdateTrafficByPeriod(System.DateTime period, long value);
    }
}
