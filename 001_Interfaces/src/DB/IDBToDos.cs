namespace Interfaces.DB
{
    public interface IDBToDos
    {
    }
}
