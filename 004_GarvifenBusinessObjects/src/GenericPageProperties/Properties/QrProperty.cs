namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// A QR code to show (Value is its text), with an optional message about its state that the
    /// page shows once.
    /// </summary>
    public class QrProperty : Property
    {
        public int Height { get; set; }
        public int Width { get; set; }
        public int? LogoMultimediaId { get; set; }
        public string LogoText { get; set; }
        public int? QrValidityPeriod { get; set; }
        public string InfoMessage { get; set; }
        public bool? IsErrorInfoMessage { get; set; }
        public bool? CloseDialogWindowClose { get; set; }
        public bool? GoToMainMenuAfterClose { get; set; }
        public bool? IsTwoStepQr { get; set; }

        /// <summary>
        /// Drops the message and what it asks for, so it is not shown again.
        /// </summary>
        public void ClearInfoMessageProperties()
        {
            InfoMessage = null;
            IsErrorInfoMessage = null;
            CloseDialogWindowClose = null;
            GoToMainMenuAfterClose = null;
        }
    }
}
