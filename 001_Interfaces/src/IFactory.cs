namespace Interfaces
{
    /// <summary>
    /// Creates a new T.
    /// </summary>
    public interface IFactory<out T>
    {
        T Create();
    }
}
