using Dispatcher.Controls;
using Dispatcher.Xaml.Verification.ParameterModels;
using Dispatcher.Xaml.Verification.ViewModels;

namespace Dispatcher.Xaml.Verification
{
    /// <summary>
    /// Start of the client verification: the limits are asked for, then the method is chosen.
    /// The parameter names the services verified for (VerificationManager.StartVerification).
    /// </summary>
    public partial class StartPage : ParameterizedPage<PayServicesModel>
    {
        private readonly StartPageViewModel _viewModel = new StartPageViewModel();

        public StartPage()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }

        public override PayServicesModel PageParameter
        {
            get { return base.PageParameter; }
            set
            {
                base.PageParameter = value;
                _viewModel.PageParameter = value;
            }
        }

        public override string PageArea => "Verification";
    }
}
