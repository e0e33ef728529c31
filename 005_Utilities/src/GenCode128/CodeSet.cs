namespace Utilities.GenCode128
{
    /// <summary>
    /// Code 128 character set in use: A holds upper case, digits, punctuation and control
    /// characters, B upper and lower case, digits and punctuation.
    /// </summary>
    public enum CodeSet
    {
        CodeA,
        CodeB
    }
}
