using Dispatcher.Controls;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// The client's paid payment codes; one is opened to see its payments.
    /// </summary>
    public partial class KoshikPaidCodesPage : Page
    {
        public KoshikPaidCodesPage()
        {
            InitializeComponent();
            var viewModel = new KoshikPaidCodesPageViewModel();
            InitializeOnLoad = viewModel;
            DataContext = viewModel;
        }
    }
}
