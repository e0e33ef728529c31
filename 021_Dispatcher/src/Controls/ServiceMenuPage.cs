namespace Dispatcher.Controls
{
    /// <summary>
    /// A page of the engineer's service menu (authorization, card registration, the menu itself).
    /// </summary>
    public class ServiceMenuPage : Page
    {
    }
}
