namespace Interfaces.DB
{
    public interface IDBKioskData
    {
        string GetKioskProperty(string name);
        string GetKioskProperty(Enums.KioskPropertyKeys prop);
        bool UpdateKioskProperty(string key, string value, bool setTimeStamp = false);
    }
}
