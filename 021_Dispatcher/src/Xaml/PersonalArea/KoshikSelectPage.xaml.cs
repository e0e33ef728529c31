using Dispatcher.Controls;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// Choice between the codes still to pay and the paid ones.
    /// </summary>
    public partial class KoshikSelectPage : Page
    {
        public KoshikSelectPage()
        {
            InitializeComponent();
            var viewModel = new KoshikSelectPageViewModel();
            DataContext = viewModel;
        }
    }
}
