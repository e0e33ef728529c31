/*
 * Code-behind that sets a 180 timeout, binds a new view model, shows its Qr in QrCode once, and
 * registers it for unload.
 */
using Dispatcher.Xaml.NCP.ZalletiaNetwork.ViewModels;

namespace Dispatcher.Xaml.NCP.ZalletiaNetwork;

public partial class ZalletiaNetworkQrComfirm
{
    public ZalletiaNetworkQrComfirm()
    {
        Timeout = 180;
        InitializeComponent();
        ZalletiaNetworkQrComfirmViewModel vm = new ZalletiaNetworkQrComfirmViewModel();
        DataContext = vm;
        QrCode.Text = vm.Qr;
        UninitializeOnUnload = vm;
    }
}
