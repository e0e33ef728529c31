namespace Interfaces.DB
{
    public interface IDBRequestCacheManager
    {
    }
}
