namespace Interfaces.DB
{
    public interface IDBDispenserManager
    {
    }
}
