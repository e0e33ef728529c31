namespace Interfaces.DB
{
    public interface IDBTerminalDataProvider
    {
    }
}
