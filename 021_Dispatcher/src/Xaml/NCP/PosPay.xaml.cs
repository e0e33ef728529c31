/*
 * Code-behind that binds a new PosPayViewModel and registers it to initialize on load and
 * uninitialize on unload.
 */
using Dispatcher.Xaml.NCP.ViewModels;

namespace Dispatcher.Xaml.NCP;

public partial class PosPay
{
    public PosPay()
    {
        InitializeComponent();
        PosPayViewModel pageVm = new PosPayViewModel();
        DataContext = pageVm;
        InitializeOnLoad = pageVm;
        UninitializeOnUnload = pageVm;
    }
}
