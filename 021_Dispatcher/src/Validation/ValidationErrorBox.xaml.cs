using System;
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.Validation
{
    /// <summary>
    /// Shown when the validation of the requisites could not be done (an error).
    /// </summary>
    public partial class ValidationErrorBox
    {
        public ValidationErrorBox()
        {
            InitializeComponent();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
