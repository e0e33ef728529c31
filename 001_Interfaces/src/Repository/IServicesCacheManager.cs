namespace Interfaces.Repository
{
    public interface IServicesCacheManager
    {
    }
}
