using System;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.NonCashPayments
{
    /// <summary>
    /// Server answer to a requisites validation: the result, its message, the variables to set on
    /// the service and how long the answer may be cached.
    /// </summary>
    public class OutValidateArgs
    {
        public bool ValidateResult { get; set; }

        public string ValidateMessage { get; set; }

        public List<Variable> Vars { get; set; } = new List<Variable>();

        /// <summary>
        /// Details the screens hide after this answer.
        /// </summary>
        public List<string> HiddenDetails { get; set; }

        /// <summary>
        /// Set when the answer may be cached until this time.
        /// </summary>
        public DateTime? СacheExpirationDate { get; set; }

        /// <summary>
        /// Names of the variables whose values key the cached answer; empty: any value.
        /// </summary>
        public string СacheKeyVars { get; set; }

        /// <summary>
        /// Financial-monitoring limit of the service's common category, when the server sends one.
        /// </summary>
        public FinMonValidateArgs FinMonValidateArgs { get; set; }
    }
}
