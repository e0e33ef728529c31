/*
 * Wraps a kiosk API call outcome: an error flag with error details, and in the generic form a
 * typed Data payload.
 */
namespace Garvifen.BusinessObjects.KioskApi
{
    public class KioskApiResult
    {
        public bool Error { get; set; }
        public KioskApiError ErrorInfo { get; set; }
    }
    public class KioskApiResult<T> : KioskApiResult
    {
        /// <summary>
        /// Copies the flag and the error object reference from a base result; Data stays at its
        /// default, and a null argument throws a NullReferenceException.
        /// </summary>
        public KioskApiResult(KioskApiResult kioskApiResult)
        {
            this.Error = kioskApiResult.Error;
            this.ErrorInfo = kioskApiResult.ErrorInfo;
        }

        public T Data { get; set; }
    }

    public class KioskApiError
    {
        public string Message { get; set; }
        public ApiStatusCode StatusCode { get; set; }
        public string RawResponse { get; set; }
    }
}
