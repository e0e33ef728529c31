namespace Interfaces.DB
{
    public interface IDBStatisticManager
    {
    }
}
