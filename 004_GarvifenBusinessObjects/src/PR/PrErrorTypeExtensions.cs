namespace Garvifen.BusinessObjects.PR
{
    public static class PrErrorTypeExtensions
    {
        /// <summary>
        /// True when every bit of flag is set in value.
        /// </summary>
        public static bool HasErrorFlag(this PR_ERROR_TYPE value, PR_ERROR_TYPE flag)
        {
            return (value & flag) == flag;
        }
    }
}
