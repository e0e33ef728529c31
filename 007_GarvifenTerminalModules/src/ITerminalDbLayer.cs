namespace Garvifen.Terminal.Modules
{
    public interface ITerminalDbLayer
    {
    }
}
