namespace Interfaces.DB
{
    public interface IDBPaymentMethodManager
    {
    }
}
