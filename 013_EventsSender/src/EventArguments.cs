/*
 * Collects named string arguments for an event in a dictionary created on first use and joins them
 * into one text string. The constructor adds the first pair and Add appends more. Both go through
 * Dictionary.Add, so a repeated key throws ArgumentException and a null key throws
 * ArgumentNullException.
 */
using System.Collections.Generic;
using System.Text;

namespace EventsSender
{
    /// <summary>
    /// Класс для формирования параметров события.
    /// </summary>
    public class EventArguments
    {
        #region Private

        private Dictionary<string, string> _arguments;

        private Dictionary<string, string> ParsedArgs
        {
            get { return _arguments ?? (_arguments = new Dictionary<string, string>()); }
        }

        /// <summary>
        /// Each pair is written as key, newline, '=', value, newline, ';' with Environment.NewLine.
        /// For example, ("id","5") gives "id", a newline, "=5", a newline, then ";". With no pairs
        /// the result is an empty string.
        /// </summary>
        public string ArgumentString
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var arg in ParsedArgs)
                {
                    sb.AppendLine(arg.Key);
                    sb.Append('=');
                    sb.AppendLine(arg.Value);
                    sb.Append(';');
                }

                return sb.ToString();
            }
        }

        #endregion Private

        #region Public
        /// <summary>
        /// конструктор для параметра-значения
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public EventArguments(string key, string value)
        {
            ParsedArgs.Add(key, value);
        }
        #endregion Public   

        public void Add(string key, string value)
        {
            ParsedArgs.Add(key, value);
        }
    }
}
