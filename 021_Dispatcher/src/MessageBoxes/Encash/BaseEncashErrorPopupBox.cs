namespace Dispatcher.MessageBoxes.Encash
{
    /// <summary>
    /// An encashment error dialog: Message for the engineer, Details for the log.
    /// </summary>
    public class BaseEncashErrorPopupBox : BaseEncashPopupBox
    {
        private string _message;

        /// <summary>
        /// Set by the opener after the dialog is built, so it notifies the dialog's binding.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyPropertyChanged();
            }
        }

        public string Details { get; set; }
    }
}
