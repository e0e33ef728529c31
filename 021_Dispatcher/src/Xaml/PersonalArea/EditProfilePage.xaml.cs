using Dispatcher.Controls;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// The client edits the name and e-mail of the profile.
    /// </summary>
    public partial class EditProfilePage : Page
    {
        public EditProfilePage()
        {
            InitializeComponent();
            var viewModel = new EditProfilePageViewModel();
            InitializeOnLoad = viewModel;
            DataContext = viewModel;
        }
    }
}
