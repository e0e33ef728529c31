namespace Dispatcher.Controls
{
    /// <summary>
    /// Marks a type as the parameter a ParameterizedPage is opened with (UIDispatcher.LoadPage with a parameter).
    /// </summary>
    public interface IPageParameter
    {
    }
}
