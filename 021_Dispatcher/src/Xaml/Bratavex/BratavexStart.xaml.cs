using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.Bratavex
{
    /// <summary>
    /// Логика взаимодействия для BratavexStart.xaml
    /// </summary>
    public partial class BratavexStart : Page
    {
        /// <summary>
        /// Start page of the Cinema skin (its StartPage): a touch anywhere opens the services page.
        /// </summary>
        public BratavexStart()
        {
            InitializeComponent();
        }

        private void StartMouseUp(object sender, MouseButtonEventArgs e)
        {
            UIDispatcher.LoadServicesPage();
        }
    }
}
