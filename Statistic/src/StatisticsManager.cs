using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Garvifen.BusinessObjects.Statistic;
using Interfaces.DB;
using Interfaces.Statistic;
using log4net;

namespace Statistic
{
    /// <summary>
    /// Keeps the terminal's statistics in the database: counters per statistic type (grouped by
    /// object and period as the type says) and the service transitions. The variables hold where
    /// the client came to the current service from ("ServiceSourceStatistic",
    /// "ServiceSourceStatisticGroupId", "ServiceSourceStatisticButtonId").
    /// </summary>
    public class StatisticsManager : IStatisticAccounter, ICryptoSystem
    {
        private static readonly ILog Logger = LogManager.GetLogger("Statistic");
        private readonly IDBStatisticManager _db;
        private readonly object _locker = new object();

        public StatisticsManager(IDBStatisticManager db)
        {
            _db = db;
        }

        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>();

        public void Add(StatisticTypes type, int objectId, decimal value = 0)
        {
            Add(new StatisticEventArgs((int)type, objectId, value));
        }

        public void Add(StatisticEventArgs args)
        {
            try
            {
                lock (_locker)
                {
                    // A type the server did not send is not counted.
                    var type = _db.GetStatisticType(args);
                    if (type == null)
                        return;

                    var objectId = type.GroupByObjectID ? args.ObjectID : 0;
                    var date = AccountingDate(type.GroupPeriodType, DateTime.Now);
                    var existing = type.GroupPeriodType == 0 ? null : _db.GetKioskStatistic(type.StatisticTypeID, objectId, date);
                    if (existing != null)
                    {
                        _db.UpdateKioskStatistic(existing.KioskStatisticID, args.Value);
                        return;
                    }

                    _db.InsertKioskStatistic(new KioskStatistics
                    {
                        StatisticTypeID = type.StatisticTypeID,
                        AccountingDate = date,
                        StatisticObjectID = objectId,
                        StatisticValue = args.Value,
                        StatisticCount = 1,
                        NeedToSend = true
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Start of the period a record is counted in: 0 every event apart, 1 hour, 2 day, 3 month.
        /// </summary>
        private static DateTime AccountingDate(int groupPeriodType, DateTime now)
        {
            switch (groupPeriodType)
            {
                case 0: return now;
                case 1: return now.Date.AddHours(now.Hour);
                case 3: return new DateTime(now.Year, now.Month, 1);
                default: return now.Date;
            }
        }

        public void AddServiceStatistic(ServiceStatisticType transitionFrom, int servId, int? buttonId = null, int? servGroupId = null,
                                        bool isMultiContext = false, Action<int> addedStatistic = null)
        {
            try
            {
                var id = _db.AddServiceStatistic(transitionFrom, servId, buttonId, servGroupId, isMultiContext);
                addedStatistic?.Invoke(id);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        public void AddServiceStatistic(int servId, bool isMultiContext = false, Action<int> addedStatistic = null)
        {
            var from = Variable("ServiceSourceStatistic");
            AddServiceStatistic(from.HasValue ? (ServiceStatisticType)from.Value : ServiceStatisticType.None, servId,
                                Variable("ServiceSourceStatisticButtonId"), Variable("ServiceSourceStatisticGroupId"),
                                isMultiContext, addedStatistic);
        }

        private int? Variable(string name)
        {
            lock (Variables)
                return Variables.TryGetValue(name, out var value) && value != null ? Convert.ToInt32(value) : (int?)null;
        }

        public void AddVariable(string name, object value)
        {
            lock (Variables)
                Variables[name] = value;
        }

        public void RemoveVariable(string name)
        {
            lock (Variables)
                Variables.Remove(name);
        }

        /// <summary>
        /// Whether the variable is set and, when a value is given, holds it; an enum and its
        /// number count as the same value.
        /// </summary>
        public bool HasVariable(string name, object value = null)
        {
            lock (Variables)
            {
                if (!Variables.TryGetValue(name, out var stored))
                    return false;
                if (value == null || Equals(stored, value))
                    return true;
                return (stored is Enum || stored is int) && (value is Enum || value is int)
                       && Convert.ToInt32(stored) == Convert.ToInt32(value);
            }
        }

        public void ClearVariables()
        {
            lock (Variables)
                Variables.Clear();
        }

        public void IncreaseNumberOfPayments(IEnumerable<int> serviceStatisticIds)
        {
            try
            {
                _db.IncreaseNumberOfPayments(serviceStatisticIds.ToList());
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        public string GetMD5Hash(string str)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(str ?? string.Empty)).Select(b => b.ToString("x2")));
        }
    }
}
