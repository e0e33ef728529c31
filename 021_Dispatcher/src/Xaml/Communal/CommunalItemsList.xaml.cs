/*
 * Creates its CommunalItemsListViewModel before the XAML loads and uses it as the load
 * initializer, the validation invoker and the DataContext. The cast fails with
 * InvalidCastException unless the view model implements IValidationInvoker.
 */
using Dispatcher.Controls;
using Dispatcher.Xaml.Communal.ViewModels;
using JetBrains.Annotations;
using Garvifen.BusinessObjects.Validation;

namespace Dispatcher.Xaml.Communal
{
    public partial class CommunalItemsList
    {
        public CommunalItemsList()
        {
            InitializeOnLoad=new CommunalItemsListViewModel();
            ValidationInvoker = (IValidationInvoker)InitializeOnLoad;
            DataContext = InitializeOnLoad;

            InitializeComponent();
        }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            base.ValidationComplete(parameters);                       
        }
    }
}
