namespace Interfaces.DB
{
    public interface IDBCassetteManager
    {
    }
}
