namespace Interfaces.PosTerminal.Models
{
    public class PaymentOperationResult : OperationResult<PaymentInfo>
    {
        public PaymentOperationResult(bool result, PaymentInfo paymentInfo)
        {
            Result = result;
            Data = paymentInfo;
            // ResponseCodeUid stays null when paymentInfo is null, when its ResponseCode is null
            // or empty, or when the code is not an integer.
            if (!string.IsNullOrEmpty(paymentInfo?.ResponseCode))
            {
                if (int.TryParse(paymentInfo.ResponseCode, out var errorCode))
                    ResponseCodeUid = PosErrorCodes.GetErrorCodeUid(errorCode, paymentInfo.IssuerName);
            }
        }

        public PaymentOperationResult(bool result, int errorCode)
        {
            Result = result;
            // An empty issuer maps to Other, so 81 gives 2056 and 999 gives 1998.
            ResponseCodeUid = PosErrorCodes.GetErrorCodeUid(errorCode, string.Empty);
        }

        /// <summary>
        /// Уникальный код из справочника ошибок
        /// 0 - успешен (мы ее только проксируем, значение из базы 0 данным руками проставлено для ненулевых ошибок)
        /// any - помечает ее проблематичной и приостанавливает оплату
        /// </summary>
        public int? ResponseCodeUid { get; }

        public string DisplayMessage { get; set; }
    }
}
