/*
 * Supplies the confirm page's QR text from the BankItem held in NcpContextData. When no BankItem
 * is there, Qr keeps its previous value.
 */
using Dispatcher.Controls.Buttons;
using Dispatcher.Xaml.NCP.ViewModels;

namespace Dispatcher.Xaml.NCP.QrNbu.ViewModels
{
    public class QrNbuConfirmViewModel : BaseQrConfirmVM
    {
        public QrNbuConfirmViewModel()
        {    
        }

        public override void SetQr()
        {
            var bank = NcpContext.NcpContextData as BankItem;
            if(bank == null)
                return;
            Qr = bank.QrText;
        }
    }
}
