using Dispatcher.Controls;

namespace Dispatcher.Xaml.Verification
{
    /// <summary>
    /// The verification did not pass: the client tries again or leaves the service.
    /// </summary>
    public partial class FailedAttempt : Page
    {
        public FailedAttempt()
        {
            InitializeComponent();
        }

        public override string PageArea => "Verification";
    }
}
