/*
 * Extends ICheckPrint with a read-only Text and a settable UnsignedPart.
 */
namespace Interfaces.Printers
{
    public interface IXmlCheckPrint : ICheckPrint
    {
        string Text { get; }
        string UnsignedPart { get; set; }
    }
}
