namespace Interfaces.DB
{
    public interface IDBPaymentManager
    {
    }
}
