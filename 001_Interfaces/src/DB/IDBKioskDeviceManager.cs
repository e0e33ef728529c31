namespace Interfaces.DB
{
    public interface IDBKioskDeviceManager
    {
    }
}
