using System;
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.Helpers.SavePayments
{
    /// <summary>
    /// Shown while the payments are being saved; it has no buttons and closes with its timeout or when UIDispatcher closes it.
    /// </summary>
    public partial class SavePayment
    {
        public SavePayment()
        {
            InitializeComponent();
        }

    }
}
