using System;
using System.Globalization;

namespace Utilities
{
    public static class XDateTime
    {
        /// <summary>Parses the text in the first of the given cultures that reads it.</summary>
        public static bool TryParse(string text, string[] cultures, out DateTime result)
        {
            foreach (var culture in cultures)
            {
                if (DateTime.TryParse(text, CultureInfo.GetCultureInfo(culture), DateTimeStyles.None, out result))
                    return true;
            }
            result = default(DateTime);
            return false;
        }
    }
}
