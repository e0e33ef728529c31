namespace Interfaces.DB
{
    public interface IExecuteQuery
    {
    }
}
