namespace Interfaces.Language
{
    /// <summary>
    /// Uids of the texts that the pages ask the language context to translate.
    /// </summary>
    public enum Lang
    {
        /// <summary>"Очікуйте дзвінок протягом:"</summary>
        CALL_COME_IN_NEXT_SECONDS = 2639,
    }
}
