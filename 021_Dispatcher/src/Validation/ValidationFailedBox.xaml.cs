using System;
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.Validation
{
    /// <summary>
    /// Shown when the requisites failed the validation.
    /// </summary>
    public partial class ValidationFailedBox
    {
        public ValidationFailedBox()
        {
            InitializeComponent();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
