/*
 * Verification button that loads its XAML on construction and clears its Command when unloaded.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Dispatcher.Controls
{
    /// <summary>
    /// Interaction logic for StartVerificationButton.xaml
    /// </summary>
    public partial class StartVerificationButton : Buttons.VerificationButton
    {
        public StartVerificationButton()
        {
            InitializeComponent();
            Unloaded += StartVerificationButton_Unloaded;
        }

        private void StartVerificationButton_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the command, so the button no longer references or runs it after it leaves
            // the tree.
            base.Command = null;
        }
    }
}
