using Dispatcher.Controls;

namespace Dispatcher.Xaml.BratavexTickets
{
    /// <summary>
    /// The ticket order confirmed by the phone page: the session, hall and seats chosen on the
    /// entertainment pages (their variables); Next goes on to the payment.
    /// </summary>
    public partial class Summary : Page
    {
        public Summary()
        {
            InitializeComponent();
        }
    }
}
