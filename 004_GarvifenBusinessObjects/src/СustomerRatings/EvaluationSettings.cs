using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Garvifen.BusinessObjects.СustomerRatings
{
    /// <summary>
    /// Free-form settings of an evaluation, stored as JSON in EVALUATION_CONFIG.config_data.
    /// Keys are matched without regard to case. A question has QuestionUid (its text's uid) and
    /// QuestionUidDefaultValue; a multiple-choice question lists its Answers, each with Uid,
    /// DefaultValue and the Value recorded when it is chosen.
    /// </summary>
    public class EvaluationSettings : Dictionary<string, object>
    {
        public EvaluationSettings() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public int? QuestionUid => GetInt("QuestionUid");

        public string QuestionUidDefaultValue => GetString("QuestionUidDefaultValue");

        public List<EvaluationSettings> Answers =>
            TryGetValue("Answers", out var value) && value != null
                ? JToken.FromObject(value).ToObject<List<EvaluationSettings>>()
                : new List<EvaluationSettings>();

        /// <summary>The value under key as a number, or null when it is missing or not a number.</summary>
        public int? GetInt(string key)
        {
            return TryGetValue(key, out var value) && value != null && int.TryParse(value.ToString(), out var result)
                ? result
                : (int?)null;
        }

        public string GetString(string key)
        {
            return TryGetValue(key, out var value) ? value?.ToString() : null;
        }
    }
}
