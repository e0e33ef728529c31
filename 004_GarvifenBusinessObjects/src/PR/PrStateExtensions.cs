namespace Garvifen.BusinessObjects.PR
{
    public static class PrStateExtensions
    {
        /// <summary>
        /// True while the payments receiver is taking money or carrying out a payment: a card read
        /// by the NFC reader then must not change the payment's card data.
        /// </summary>
        public static bool IsBlockedNfcReadPrState(this PrState state)
        {
            switch (state)
            {
                case PrState.Receiving:
                case PrState.Validation:
                case PrState.WaitValidateFlag:
                case PrState.PosTerminal:
                case PrState.PR_PAYM:
                case PrState.PR_PAYMNCHARGE:
                case PrState.PR_PAYRECV:
                    return true;
                default:
                    return false;
            }
        }
    }
}
