namespace Interfaces.DB
{
    public interface IDBUiResourcesManager
    {
    }
}
