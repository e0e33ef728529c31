namespace Dispatcher.Xaml.StartPages
{
    public partial class LifeStart
    {
        /// <summary>
        /// Empty start page with no code-behind logic.
        /// </summary>
        public LifeStart()
        {
        }
    }
}
