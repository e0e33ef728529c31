/*
 * Describes a QR code to show: its encoded text, size, optional logo and validity period, plus
 * message and closing flags. It counts as having a value when the text is non-empty.
 */
using System;

namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class QrInput : BaseInput
    {
        private string _value;

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public int Height { get; set; }
        public int Width { get; set; }
        public int? LogoMultimediaId { get; set; }
        public string LogoText { get; set; }
        public override bool HasValue => !String.IsNullOrEmpty(Value);
        public int? QrValidityPeriod { get; set; }
        public string InfoMessage { get; set; }
        public bool? IsErrorInfoMessage { get; set; }
        public bool? CloseDialogWindowClose { get; set; }
        public bool? GoToMainMenuAfterClose { get; set; }
        public bool? IsTwoStepQr { get; set; }
    }
}
