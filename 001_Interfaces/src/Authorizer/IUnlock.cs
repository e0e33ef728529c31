namespace Interfaces.Authorizer
{
    public interface IUnlock
    {
    }
}
