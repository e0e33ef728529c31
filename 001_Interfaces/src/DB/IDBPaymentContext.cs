namespace Interfaces.DB
{
    public interface IDBPaymentContext
    {
    }
}
