/*
 * Code-behind for an SMS confirmation page that loads its markup and binds a new
 * SmsConfirmViewModel as DataContext.
 */
namespace Dispatcher.Xaml.NCP
{
    using System.Windows;

    using Dispatcher.Xaml.NCP.ViewModels;

    /// <summary>
    /// Interaction logic for WelvitoSMSConfirm.xaml
    /// </summary>
    public partial class WelvitoSMSConfirm
    {
        public WelvitoSMSConfirm()
        {
            InitializeComponent();
            this.DataContext = new SmsConfirmViewModel();
        }
    }
}
