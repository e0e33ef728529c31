/*
 * Code-behind for the rules page, a plain Dispatcher.Controls.Page whose constructor only loads
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls;

namespace Dispatcher.Xaml.Lottery
{
    /// <summary>
    /// Interaction logic for Rules.xaml
    /// </summary>
    public partial class Rules : Dispatcher.Controls.Page
    {
        public Rules()
        {
            InitializeComponent();
        }
    }
}
