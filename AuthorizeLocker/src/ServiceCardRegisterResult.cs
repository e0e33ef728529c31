namespace AuthorizeLocker
{
    /// <summary>
    /// Registered is the first member, so it is also the default value.
    /// </summary>
    public enum ServiceCardRegisterResult
    {
        Registered,
        Disabled,
        NotConfigured,
        Tokenized,
        Failed
    }
}
