using Dispatcher.Controls;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// Main page of the personal area: the client's profile and the way to each section.
    /// </summary>
    public partial class MainPage : Page
    {
        public MainPage()
        {
            InitializeComponent();
            var viewModel = new MainPageViewModel();
            InitializeOnLoad = viewModel;
            DataContext = viewModel;
        }
    }
}
