namespace Interfaces
{
    public interface IServiceDictionary
    {
    }
}
