namespace Dispatcher.MessageBoxes.Encash
{
    /// <summary>
    /// An encashment error dialog: Message for the engineer, Details for the log.
    /// </summary>
    public class BaseEncashErrorPopupBox : BaseEncashPopupBox
    {
        public string Message { get; set; }

        public string Details { get; set; }
    }
}
