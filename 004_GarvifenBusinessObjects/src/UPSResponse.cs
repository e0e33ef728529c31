namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// The payment system's (UPS) answer.
    /// </summary>
    public class UPSResponse
    {
        public UPSResult ResultResponse { get; set; }
    }

    public class UPSResult
    {
        public ResultCode Code { get; set; }

        public string Message { get; set; }
    }
}
