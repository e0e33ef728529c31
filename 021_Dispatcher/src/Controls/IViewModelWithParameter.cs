namespace Dispatcher.Controls
{
    /// <summary>
    /// A page model that receives the page's parameter (ParameterizedViewModelPage hands it on).
    /// </summary>
    public interface IViewModelWithParameter<TPageParameter>
    {
        TPageParameter PageParameter { get; set; }
    }
}
