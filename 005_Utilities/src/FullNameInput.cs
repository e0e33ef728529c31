using System;

namespace Utilities
{
    /// <summary>
    /// Побудова масок і розбір багатослівного вводу ПІБ.
    /// </summary>
    public static class FullNameInput
    {
        /// <summary>
        /// Максимальна довжина кожної з частин ПІБ.
        /// </summary>
        public const int MaxPartLength = 47;

        /// <summary>
        /// Розділювач частин ПІБ.
        /// </summary>
        public const char Separator = ' ';

        /// <summary>
        /// Дефолтна маска слова для часткового вводу; на випадок якщо не задано жодної маски.
        /// </summary>
        private static readonly string DefaultWordProcess = "[^ ]{0," + MaxPartLength + "}";

        // Дефолтні маски СЛОВА завершеного вводу залежно від мінімальної кількості символів слова:
        // вигляд "[^ ]{min,47}" (для мінімуму 2 — "[^ ]{2,47}").
        private static string DefaultWordComplete(int minSymbols)
        {
           // Doubled braces are literal in the interpolated string, so minSymbols 2 gives "[^
           // ]{2,47}".
           return $"[^ ]{{{minSymbols},{MaxPartLength}}}";
        }

        /// <summary>
        /// Дефолтна маска по батькові для часткового вводу (допускає кілька слів).
        /// </summary>
        private static readonly string DefaultPatronymicProcess = "(?:[^ ]+ )*[^ ]*";

        // Дефолтна маска завершеного по батькові — одне чи кілька слів, розділених пробілом.
        private static readonly string DefaultPatronymicComplete = "[^ ]+(?: [^ ]+)*";

        // Побудова регулярного виразу для часткового вводу ПІБ.
        public static string BuildProcessMask(
            string lastNameProcessMask, string lastNameCompleteMask,
            string firstNameProcessMask, string firstNameCompleteMask,
            string middleNameProcessMask,
            int lastNameMinSymbols = 2, int firstNameMinSymbols = 2)
        {
            string processLast = Part(lastNameProcessMask, DefaultWordProcess);
            string completeLast = Part(lastNameCompleteMask, DefaultWordComplete(lastNameMinSymbols));
            string processFirst = Part(firstNameProcessMask, DefaultWordProcess);
            string completeFirst = Part(firstNameCompleteMask, DefaultWordComplete(firstNameMinSymbols));
            string processMid = Part(middleNameProcessMask, DefaultPatronymicProcess);
            // Accepts any prefix of a valid entry: a partial last name; a complete last name, a
            // space and a partial first name; or both names complete plus a partial patronymic.
            // The lookaheads reject a leading space and any double space. With the defaults,
            // "Ivanenko I" matches, but "I Ivan" does not, because a complete last name needs 2
            // symbols.
            return $"^(?! )(?!.*  )(?:{processLast}?|{completeLast} (?:{processFirst}?|{completeFirst} {processMid}?))$";
        }

        /// <summary>
        /// Регулярний вираз для завершеного ПІБ: прізвище, ім'я та необов'язкове по батькові
        /// <paramref name="middleNameCompleteMask"/> із дефолтом <see cref="DefaultPatronymicComplete"/>.
        /// </summary>
        public static string BuildCompleteMask(
            string lastNameCompleteMask, string firstNameCompleteMask, string middleNameCompleteMask,
            int lastNameMinSymbols = 2, int firstNameMinSymbols = 2)
        {
            string completeLast = Part(lastNameCompleteMask, DefaultWordComplete(lastNameMinSymbols));
            string completeFirst = Part(firstNameCompleteMask, DefaultWordComplete(firstNameMinSymbols));
            string completeMid = Part(middleNameCompleteMask, DefaultPatronymicComplete);
            // The patronymic is optional, and one trailing space is still accepted.
            return "^" + completeLast + " " + completeFirst + "(?: " + completeMid + ")? ?$";
        }

        /// <summary>
        /// Розбиття повного ПІБ на три частини за пробілами; кожна частина обрізається.
        /// </summary>
        public static string[] Split(string fullName)
        {
            // A count of 3 keeps everything after the second word in the third chunk, so a
            // multi-word patronymic stays whole. Missing parts stay empty, and null input gives
            // three empty strings.
            string[] chunks = (fullName ?? string.Empty).Trim().Split(new[] { Separator }, 3, StringSplitOptions.RemoveEmptyEntries);
            string[] result = { string.Empty, string.Empty, string.Empty };
            for (int i = 0; i < chunks.Length; i++)
            {
                // Removes spaces that Split can leave at the start of the third chunk.
                result[i] = chunks[i].Trim();
            }
            return result;
        }

        /// <summary>
        /// Збирання ПІБ у повний рядок через пробіл до першої порожньої частини.
        /// </summary>
        public static string Join(string lastName, string firstName, string middleName)
        {
            string joined = string.Empty;
            foreach (string raw in new[] { lastName, firstName, middleName })
            {
                // A null or empty part ends the join, so a patronymic after an empty first name is
                // dropped.
                if (string.IsNullOrEmpty(raw)) break;
                joined = joined.Length == 0 ? raw.Trim() : joined + Separator + raw.Trim();
            }
            return joined;
        }

        // Повертає групу "(?:…)" з маски після зрізання початкового ^ та кінцевого $.
        private static string Part(string mask, string defaultPattern)
        {
           // The ^ and $ anchors are stripped so the mask can sit inside the combined pattern, but
           // an escaped "\$" is kept. The group stops alternation inside a mask from spreading
           // into the surrounding pattern.
           string value = string.IsNullOrEmpty(mask) ? defaultPattern : mask.Trim();
            if (value.StartsWith("^")) value = value.Substring(1);
            if (value.EndsWith("$") && !value.EndsWith("\\$")) value = value.Substring(0, value.Length - 1);
            return "(?:" + value + ")";
        }
    }
}
