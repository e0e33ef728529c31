using System;
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects.СustomerRatings;
using Interfaces.DB;

namespace Utilities.Evaluation
{
    /// <summary>
    /// The kiosk's client-evaluation settings as the interface uses them. Reload tells the
    /// interface that new settings were stored, so it reads them again before the next client.
    /// Every client served raises each evaluation's counter; an evaluation is asked once its
    /// counter reaches IntervalBetweenClients and, where IntervalByDays is set, that many days
    /// have passed since its period started. Asking it starts a new period.
    /// </summary>
    public static class TerminalEvaluationHelper
    {
        private static readonly object Locker = new object();

        private static List<TerminalEvaluationConfig> _configs;

        /// <summary>Raised by Reload.</summary>
        public static event EventHandler Reloaded;

        /// <summary>The evaluation being asked now: set before its box is shown, cleared once answered.</summary>
        public static TerminalEvaluationConfig CurrentEvaluation { get; private set; }

        private static IDBTerminalEvaluations Db => DependencyManager.Resolve<IDBTerminalEvaluations>();

        /// <summary>The enabled configs, read from the database once and kept with their counters.</summary>
        private static List<TerminalEvaluationConfig> Configs =>
            _configs ?? (_configs = Db?.GetCofigs() ?? new List<TerminalEvaluationConfig>());

        public static void Reload()
        {
            lock (Locker)
            {
                _configs = null;
            }
            Reloaded?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>Counts one more client for every evaluation and stores the counters.</summary>
        public static void IncreaseClientCount()
        {
            lock (Locker)
            {
                foreach (var config in Configs)
                {
                    config.CientIntervalCounter++;
                    Db.UpdateTerminalEvaluationCounter(config);
                }
            }
        }

        public static bool IsDue(TerminalEvaluationConfig config, DateTime now)
        {
            return config.IsEnabled
                   && config.CientIntervalCounter >= config.IntervalBetweenClients
                   && (!config.IntervalByDays.HasValue || now >= config.StartTime.AddDays(config.IntervalByDays.Value));
        }

        /// <summary>
        /// Hands the first due evaluation to show (which tells whether a box was shown); a shown
        /// evaluation starts its new period. False when none is due or none was shown.
        /// </summary>
        public static bool ShowNextEvaluation(Func<TerminalEvaluationConfig, bool> show)
        {
            TerminalEvaluationConfig next;
            lock (Locker)
            {
                next = Configs.FirstOrDefault(config => IsDue(config, DateTime.Now));
            }
            if (next == null)
                return false;

            CurrentEvaluation = next;
            if (!show(next))
            {
                CurrentEvaluation = null;
                return false;
            }
            lock (Locker)
            {
                Db.ResetTerminalEvaluationCounter(next);
            }
            return true;
        }

        /// <summary>Stores the client's answer to the current evaluation.</summary>
        public static void CompleteEvaluation(string data, string clientData)
        {
            var evaluation = CurrentEvaluation;
            if (evaluation == null)
                return;
            Db?.AddRating(evaluation.RatingType, data, clientData);
            CurrentEvaluation = null;
        }
    }
}
