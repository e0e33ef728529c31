namespace Interfaces.DB
{
    public interface IDBLanguageManager
    {
    }
}
