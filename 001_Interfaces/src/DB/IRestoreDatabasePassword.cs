namespace Interfaces.DB
{
    public interface IRestoreDatabasePassword
    {
    }
}
