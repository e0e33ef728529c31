using System;
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.Validation
{
    /// <summary>
    /// The wait window shown while the requisites are validated on the server.
    /// </summary>
    public partial class ValidationScreen
    {
        public ValidationScreen()
        {
            InitializeComponent();
        }
    }
}
