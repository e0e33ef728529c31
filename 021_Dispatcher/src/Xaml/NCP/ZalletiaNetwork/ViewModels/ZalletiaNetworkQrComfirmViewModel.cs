/*
 * Adds no behaviour of its own, so QR, timers and polling come from BaseQrConfirmVM.
 */
using Dispatcher.Xaml.NCP.ViewModels;

namespace Dispatcher.Xaml.NCP.ZalletiaNetwork.ViewModels;

public class ZalletiaNetworkQrComfirmViewModel : BaseQrConfirmVM
{
    public ZalletiaNetworkQrComfirmViewModel() : base()
    {
    }
}
