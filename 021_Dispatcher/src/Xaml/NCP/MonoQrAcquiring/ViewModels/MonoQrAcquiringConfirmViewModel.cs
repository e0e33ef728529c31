/*
 * Adds nothing to BaseQrConfirmVM, so all setup comes from the base constructor.
 */
using Dispatcher.Xaml.NCP.ViewModels;

namespace Dispatcher.Xaml.NCP.MonoQrAcquiring.ViewModels
{
    public class MonoQrAcquiringConfirmViewModel : BaseQrConfirmVM
    {
        public MonoQrAcquiringConfirmViewModel() : base()
        {
        }
    }
}
