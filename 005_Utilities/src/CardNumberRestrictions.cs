using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Utilities
{
    /// <summary>
    /// Перевірка введеного номера картки на відповідність обмеженням:
    /// PATTERN_CARD_BIN (префікс), COMPLETE_CARD_BIN (регулярний вираз), CARD_BINS (перелік BIN-ів).
    /// </summary>
    public static class CardNumberRestrictions
    {
        /// <summary>
        /// Мінімальна довжина введеного номера, з якої перевіряється обмеження CARD_BINS.
        /// </summary>
        private const int MinBinLength = 8;

        /// <summary>
        /// Чи проходить введений номер картки всі обмеження, що діють (PATTERN_CARD_BIN, COMPLETE_CARD_BIN, CARD_BINS).
        /// </summary>
        /// <param name="cardNumber">Введений номер картки.</param>
        /// <param name="patternBin">Обмеження PATTERN_CARD_BIN, або пустий рядок якщо немає.</param>
        /// <param name="completeMask">Обмеження COMPLETE_CARD_BIN, або пустий рядок якщо немає.</param>
        /// <param name="cardBins">Обмеження CARD_BINS, або пустий рядок якщо немає.</param>
        /// <param name="mode">Як саме перевіряти обмеження.</param>
        public static bool IsAllowed(string cardNumber, string patternBin, string completeMask, string cardBins, CardRestrictionsCheckMode mode)
        {
            // Empty input or SkipAll passes. The prefix check applies only once the number is as
            // long as the pattern, so partial input is not rejected early. CARD_BINS applies only
            // in Full mode and only from 8 digits.
            if (string.IsNullOrEmpty(cardNumber) || mode == CardRestrictionsCheckMode.SkipAll)
                return true;

            // PATTERN_CARD_BIN: номер, не коротший за шаблон, має починатися з нього.
            if (!string.IsNullOrEmpty(patternBin) && cardNumber.Length >= patternBin.Length && cardNumber.Substring(0, patternBin.Length) != patternBin)
                return false;

			// COMPLETE_CARD_BIN: номер має відповідати регулярному виразу.
            if (!string.IsNullOrEmpty(completeMask) && !Regex.IsMatch(cardNumber, completeMask))
                return false;

            // CARD_BINS: обмеження видів карток.
            if (mode == CardRestrictionsCheckMode.Full
                && !string.IsNullOrEmpty(cardBins)
                && cardNumber.Length >= MinBinLength
                && !MatchesAnyBin(cardNumber, cardBins.Split(',')))
                return false;
				

            return true;
        }

        /// <summary>
        /// Чи відповідає номер картки хоча б одному з перелічених BIN-ів.
        /// Номер, коротший за BIN, зіставляється як префікс BIN-а.
        /// </summary>
        private static bool MatchesAnyBin(string cardNumber, IEnumerable<string> cardBins)
        {
            // Blank entries in the comma list, as in "1234,,5678", are dropped, and an empty list
            // passes.
            var bins = cardBins.Select(b => b.Trim()).Where(b => b.Length > 0).ToList();
            // A number shorter than a BIN passes if it is a prefix of that BIN. With BIN
            // "1234567890", the 8-digit "12345678" passes while "12345679" fails.
            return bins.Count == 0
                || bins.Any(b => cardNumber.StartsWith(b, StringComparison.Ordinal)
                              || (cardNumber.Length < b.Length && b.StartsWith(cardNumber, StringComparison.Ordinal)));
        }

        /// <summary>
        /// A known BIN gives Full. An unknown BIN skips only CARD_BINS, or skips everything when
        /// skipAllWhenBinUnknown is set.
        /// </summary>
        public static CardRestrictionsCheckMode GetCheckMode(bool binUnknown, bool skipAllWhenBinUnknown) {
           if (! binUnknown)
              return CardRestrictionsCheckMode.Full;

           if (! skipAllWhenBinUnknown)
              return CardRestrictionsCheckMode.SkipCardBins;

           return CardRestrictionsCheckMode.SkipAll;
        }


    }
}
