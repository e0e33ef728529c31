using System.Windows.Input;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Network.ServiceClients.Model;
using Utilities;

namespace Dispatcher.Commands
{
    /// <summary>
    /// Commands that open the personal area.
    /// </summary>
    public static class PersonalAreaCommands
    {
        /// <summary>
        /// A signed-in client goes to the personal area main page, anyone else to the sign-in page.
        /// </summary>
        public static readonly ICommand LoadStartPage = new RelayCommand(o =>
            UIDispatcher.LoadPage(DependencyManager.Resolve<PersonalAreaSession>().Client != null
                ? PersonalAreaPages.MainPage
                : PersonalAreaPages.LoginPage));
    }
}
