namespace Dispatcher.Controls
{
    /// <summary>
    /// Страница выбора способа верификации
    /// </summary>
    public class ChooseVerificationMethodPage : Page
    {
        /// <summary>
        /// Empty override, so this page takes no action when the page timer expires.
        /// </summary>
        public override void TimerTimeout() { }
    }
}
