using System;
using System.Collections.Generic;
using System.Linq;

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

        /// <summary>
        /// Set by the server when it allows (or forbids) the verification process of the client.
        /// </summary>
        public bool? AllowVerification { get; set; }

        /// <summary>
        /// The value of the variable of that name in Vars (null when absent); setting it replaces
        /// the value or adds a temporary variable.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string this[string name]
        {
            get { return Vars?.FirstOrDefault(v => v.Name == name)?.Value?.ToString(); }
            set
            {
                if (Vars == null) Vars = new List<Variable>();
                var variable = Vars.FirstOrDefault(v => v.Name == name);
                if (variable != null) variable.Value = value;
                else Vars.Add(new Variable(name, value, VariableType.Temporary));
            }
        }
    }
}
