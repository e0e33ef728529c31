namespace Interfaces.DB
{
    public interface IDBMultimediaManager
    {
    }
}
