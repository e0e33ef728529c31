namespace Interfaces.DB
{
    public interface IDBUserManager
    {
    }
}
