using System;
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// The wait window: Message is the text to show.
    /// </summary>
    public partial class WaitBox
    {
        public WaitBox()
        {
            InitializeComponent();
        }
    }
}
