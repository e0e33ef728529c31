namespace Interfaces.DB
{
    public interface IDbAdManager
    {
    }
}
