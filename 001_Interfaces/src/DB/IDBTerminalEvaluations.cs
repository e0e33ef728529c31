namespace Interfaces.DB
{
    public interface IDBTerminalEvaluations
    {
    }
}
