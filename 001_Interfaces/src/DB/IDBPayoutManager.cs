namespace Interfaces.DB
{
    public interface IDBPayoutManager
    {
    }
}
