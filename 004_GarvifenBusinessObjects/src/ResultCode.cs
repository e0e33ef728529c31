namespace Garvifen.BusinessObjects
{
    public enum ResultCode
    {
        /// <summary>
        /// Ok is 0, the enum default, so an unset ResultCode reads as Ok.
        /// </summary>
        Ok = 0,
        Error = 1
    }
}
