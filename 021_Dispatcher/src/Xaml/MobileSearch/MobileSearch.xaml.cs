using Dispatcher.Controls;
using System;

namespace Dispatcher.Xaml.MobileSearch
{
    /// <summary>
    /// Логика взаимодействия для MobileSearch.xaml
    /// </summary>
    public partial class MobileSearch : Page
    {
        public MobileSearch()
        {
            InitializeComponent();
            // The codes come from the view model; the shown mask is the page's service's "Phone" setting.
            Phone.Mask = ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "Phone", "Mask");
        }

        protected override void OnInitialized(EventArgs e)
        {
            // The view model comes from VariableCachedData and is assigned before base
            // initialization runs.
            DataContext = VariableCachedData.ModelFor<MobileSearchVM>();
            base.OnInitialized(e);
        }
    }
}
