namespace Interfaces.Authorizer
{
    public interface ILock
    {
    }
}
