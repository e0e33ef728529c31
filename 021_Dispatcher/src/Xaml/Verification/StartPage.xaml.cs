using Dispatcher.Controls;
using Dispatcher.Xaml.Verification.ViewModels;

namespace Dispatcher.Xaml.Verification
{
    /// <summary>
    /// Start of the client verification: the limits are asked for, then the method is chosen.
    /// </summary>
    public partial class StartPage : Page
    {
        public StartPage()
        {
            InitializeComponent();
            DataContext = new StartPageViewModel();
        }
    }
}
