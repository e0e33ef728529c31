/*
 * Maps a status text shown by the card terminal to a PosOperationStatus by substring matching.
 * Null or unrecognised text falls back to InProgress, so callers never get an exception for
 * unknown screens.
 */
namespace Interfaces.PosTerminal.Enums
{
    public static class VerifoneTextStatusDictionary
    {
        public static PosOperationStatus GetState(this string text)
        {
            // Null is treated as still busy instead of letting Contains throw.
            if (text == null)
                return PosOperationStatus.InProgress;

            // Cases are tested top to bottom and the first match wins, so moving a broader phrase
            // above a narrower one changes the result. Contains is ordinal and case-sensitive, so
            // each phrase must match the terminal text exactly.
            switch (text)
            {
                case var _ when text.Contains("ВВЕДIТЬ ЧИ ПIДНЕСIТЬ КАРТУ"):
                    return PosOperationStatus.WaitingForCard;
                case var _ when text.Contains("ЗАБЕРIТЬ КАРТУ"):
                    return PosOperationStatus.CardWasRead;
                case var _ when text.Contains("ОЧIКУЄТЬСЯ ПIН") || text.Contains("PIN ЗАБЛОКОВ."):
                    return PosOperationStatus.PinEntryIsNeeded;
                case var _ when text.Contains("ЗВ'ЯЗОК") || text.Contains("АУТЕНТИФIКАЦIЯ"):
                    return PosOperationStatus.AuthorizationInProgress;
                case var _ when text.Contains("ОБРОБКА КАРТИ"):
                    return PosOperationStatus.InProgress;
                case var _ when text.Contains("СХВАЛЕНО"):
                    return PosOperationStatus.PrintingReceipt;
                case var _ when text.Contains("ВВЕДIТЬ КАРТУ"):
                    return PosOperationStatus.WaitingForCashierAction;
                // Completion and two error texts all map to None; the unknown-error phrase
                // contains a double space and must match exactly.
                case var _ when text.Contains("ТРАНЗАКЦIЯ ЗАВЕРШЕНА") || text.Contains("НЕВIДОМА ПОМИЛКА  rr") || text.Contains("ПОМИЛКА ЗВ'ЯЗКУ"):
                    return PosOperationStatus.None;
                default:
                    return PosOperationStatus.InProgress;
            }
        }
    }
}
