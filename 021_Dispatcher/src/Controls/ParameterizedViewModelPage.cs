/*
 * Page that holds a typed page parameter and view model, makes the view model the page's
 * DataContext, and passes each new parameter on to it.
 */
using System.Printing;
using System.Windows.Controls;
using Dispatcher.Controls.Primitive;
using Interfaces.ClientService;

namespace Dispatcher.Controls
{
    public class ParameterizedViewModelPage<TPageParameter, TViewModel> : ParameterizedPage<TPageParameter>
        where TPageParameter : IPageParameter
        where TViewModel : class, IViewModelWithParameter<TPageParameter>
    {
        private TPageParameter _pageParameter;
        private TViewModel _viewModel;
        public TViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                this.DataContext = value;
            }
        }
        public override TPageParameter PageParameter
        {
            get { return _pageParameter; }
            set
            {
                _pageParameter = value;
                NotifyPropertyChanged(nameof(PageParameter));
                // Without a view model the parameter is only stored; a view model assigned later
                // does not receive it from this setter.
                if (ViewModel == null) return;
                ViewModel.PageParameter = value;
            }
        }
    }
}
