using System.Collections.Generic;

namespace Garvifen.BusinessObjects.СustomerRatings
{
    /// <summary>
    /// Free-form settings of an evaluation, stored as JSON in EVALUATION_CONFIG.config_data.
    /// </summary>
    public class EvaluationSettings : Dictionary<string, object>
    {
    }
}
