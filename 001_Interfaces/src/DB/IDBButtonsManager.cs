namespace Interfaces.DB
{
    public interface IDBButtonsManager
    {
    }
}
