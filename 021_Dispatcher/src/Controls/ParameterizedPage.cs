namespace Dispatcher.Controls
{
    /// <summary>
    /// A page opened with a parameter: UIDispatcher sets PageParameter before the page is shown.
    /// </summary>
    public class ParameterizedPage<TPageParameter> : Page
    {
        private TPageParameter _pageParameter;

        public virtual TPageParameter PageParameter
        {
            get { return _pageParameter; }
            set
            {
                _pageParameter = value;
                NotifyPropertyChanged(nameof(PageParameter));
            }
        }
    }
}
