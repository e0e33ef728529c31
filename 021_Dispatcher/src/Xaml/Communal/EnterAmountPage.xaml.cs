/*
 * Page for entering a payment amount. The constructor that takes a utility builds
 * EnterAmountPageViewModel for it and uses it as both InitializeOnLoad and DataContext before the
 * XAML is built.
 */
using Dispatcher.Xaml.Communal.ViewModels;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Dispatcher.Xaml.Communal
{
    public partial class EnterAmountPage
    {
        public EnterAmountPage()
        {
            InitializeComponent();
        }

        public EnterAmountPage(CommunalUtility communalUtility)
        {
            InitializeOnLoad = new EnterAmountPageViewModel(communalUtility);
            DataContext = InitializeOnLoad;
            InitializeComponent();
        }
    }
}
