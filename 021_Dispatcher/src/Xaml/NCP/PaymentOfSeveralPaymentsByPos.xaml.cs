/*
 * Code-behind that binds a new PosPayViewModel and passes it to both InitializeOnLoad and
 * UninitializeOnUnload, which run it on load and unload.
 */
using Dispatcher.Xaml.NCP.ViewModels;

namespace Dispatcher.Xaml.NCP
{
    public partial class PaymentOfSeveralPaymentsByPos
    {
        public PaymentOfSeveralPaymentsByPos()
        {
            InitializeComponent();

            PosPayViewModel pageVm = new PosPayViewModel();
            this.DataContext = pageVm;
            this.InitializeOnLoad = pageVm;
            this.UninitializeOnUnload = pageVm;
        }
    }
}
