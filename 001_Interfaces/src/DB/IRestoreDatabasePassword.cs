namespace Interfaces.DB
{
    /// <summary>
    /// A single call with no arguments and no result.
    /// </summary>
    public interface IRestoreDatabasePassword
    {
        void RestoreDatabasePassword();
    }
}
