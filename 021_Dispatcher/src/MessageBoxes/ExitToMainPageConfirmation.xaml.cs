/*
 * Code-behind for an exit-to-main-page confirmation popup; its constructor only loads the XAML
 * content.
 */
using Dispatcher.Context;
using Utilities.ExtensionHelpers;

namespace Dispatcher.MessageBoxes
{
    public partial class ExitToMainPageConfirmation
    {
        public ExitToMainPageConfirmation()
            : base()
        {
            InitializeComponent();
        }
    }
}
