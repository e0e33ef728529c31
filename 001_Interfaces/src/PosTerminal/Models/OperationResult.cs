/*
 * Generic result holding a success flag and data that only subclasses may set.
 */
namespace Interfaces.PosTerminal.Models
{
    public class OperationResult<T>
    {
        public bool Result { get; set; }
        public T Data { get; protected set; }
    }
}
