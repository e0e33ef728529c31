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
