using Dispatcher.Controls;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// Sign-in of the client to the personal area: phone number and password.
    /// </summary>
    public partial class LoginPage : Page
    {
        public LoginPage()
        {
            InitializeComponent();
            var viewModel = new LoginPageViewModel();
            DataContext = viewModel;
            // The password keyboard shows the input's text as bullets: the typed password is its
            // unmasked text.
            PasswordInput.TextChanged += (sender, args) => viewModel.Password = PasswordInput.UnmaskedText;
        }
    }
}
