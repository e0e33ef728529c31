/*
 * Code-behind that only binds a new SmsConfirmViewModel, with no load or unload hooks.
 */
using Dispatcher.Xaml.NCP.ViewModels;

namespace Dispatcher.Xaml.NCP;

public partial class SMSConfirm : Controls.Page
{
    public SMSConfirm() : base()
    {
        InitializeComponent();

        DataContext = new SmsConfirmViewModel();
    }
}
