// Stand-ins for System.Printing.PrintSystemObject and its plain descendants (named objects of the print system).
namespace System.Printing
{
    public abstract class PrintSystemObject : IDisposable
    {
        public virtual string Name { get; set; }

        public void Dispose()
        {
        }
    }

    public abstract class PrintFilter : PrintSystemObject
    {
    }

    public sealed class PrintDriver : PrintFilter
    {
    }

    public sealed class PrintPort : PrintSystemObject
    {
    }

    public abstract class PrintSystemObjects : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
