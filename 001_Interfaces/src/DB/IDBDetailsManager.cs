namespace Interfaces.DB
{
    public interface IDBDetailsManager
    {
    }
}
