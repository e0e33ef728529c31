using System;
using System.Windows;
using System.Windows.Forms.Integration;
using Gma.QrCodeNet.Encoding.Windows.Controls;
using Dispatcher.Helpers;

namespace Dispatcher.Browser
{
    /// <summary>
    /// Shows a link of a terminal text as a QR code to scan with a phone, with its caption and address.
    /// </summary>
    public partial class ShowQRLink
    {
        public ShowQRLink(Uri link, string caption)
        {
            InitializeComponent();
            var address = link?.ToString() ?? string.Empty;
            // The QR control is a WinForms control, hosted in the WPF popup.
            QrHost.Child = new WindowsFormsHost { Child = new QrCodeControl { Text = address } };
            Address.Text = address;
            Caption.Text = caption ?? string.Empty;
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindowForPopup();
        }
    }
}
