/*
 * Grey screen offering to print the last encashment check text. Setting the text turns the Print
 * button on only when the text is non-empty. Print raises an OK completion first. Then, if the
 * printer is connected, it prints through the payments receiver and closes the dialog; otherwise
 * it shows the service-disabled message.
 */
using System.Windows;
using Dispatcher.Commands;
using Dispatcher.Context;
using Interfaces.Event.Dialog;
using Interfaces.Printers.Enum;
using ValueType = System.ValueType;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Серый екран с предложением распечатать последнюю инкассацию
    /// </summary>
    public partial class MessageBoxPrintEncashmentCheck
    {
        #region Свойства

        private string _encashmentCheck;

        public string EncashmentCheck
        {
            get { return _encashmentCheck; }
            // The constructor is the only caller. Because the field starts null, passing null or
            // using the parameterless constructor hits the early return, so Print keeps whatever
            // enabled state the XAML gave it.
            private set
            {
                if (value == _encashmentCheck)
                {
                    return; 
                }
                _encashmentCheck = value;
                Print.IsEnabled = !string.IsNullOrEmpty(value);
                NotifyPropertyChanged("EncashmentCheck");
            }
        }
        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        public MessageBoxPrintEncashmentCheck()
        {
            InitializeComponent();
        }
        public MessageBoxPrintEncashmentCheck(string encashmentCheck)
            : this()
        {
            EncashmentCheck = encashmentCheck;
        }
        #endregion

        #region Методы
        private void PrintClick(object sender, RoutedEventArgs e)
        {
            // Completion is raised before the printer check, so it fires even when nothing gets
            // printed.
            RaiseDialogCompletedEvent(DialogResult.OK);

            if (ModuleContext.PaymentsReceiver.PrinterState == PrinterState.Connected)
            {
                ModuleContext.PaymentsReceiver.PrintCheck(EncashmentCheck, true);
                WindowCommands.CloseDialogWindow.Execute(null);
            }
            else
            {
                // On this path the dialog is not closed here.
                ModuleContext.UiManager.ShowServiceDisabledMessage();
            }
        }
        #endregion
    }
}
