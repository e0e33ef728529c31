using Dispatcher.Controls;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// The client's payment codes still to pay; one is opened to pay it.
    /// </summary>
    public partial class KoshikCodesPage : Page
    {
        public KoshikCodesPage()
        {
            InitializeComponent();
            var viewModel = new KoshikCodesPageViewModel();
            InitializeOnLoad = viewModel;
            DataContext = viewModel;
        }
    }
}
