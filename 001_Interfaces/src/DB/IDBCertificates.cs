namespace Interfaces.DB
{
    public interface IDBCertificates
    {
    }
}
