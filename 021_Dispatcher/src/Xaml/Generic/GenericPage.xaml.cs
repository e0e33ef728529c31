/*
 * Hosts a generic page in one of two modes, chosen when it loads. With a PageParameter it runs a
 * verification view model built from "verification_id" and the selected verification type, and
 * sets the area to Verification with a 240 timeout. Without one it uses the cached
 * ServiceGenericPageViewModel, which also becomes the page's ValidationInvoker. InputStarted
 * events that bubble up from ExtTextBox and BaseLabel children pass to the service view model,
 * which can mark them handled. Unloading uninitializes the model and detaches both handlers.
 */
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Xaml.Generic.ViewModels;
using Dispatcher.Xaml.Verification.ParameterModels;
using Garvifen.BusinessObjects;

namespace Dispatcher.Xaml.Generic
{
    /// <summary>
    /// Логика взаимодействия для GenericPage.xaml
    /// </summary>
    public partial class GenericPage : ParameterizedPage<VerificationTypeModel>
    {
        /// <summary>
        /// The delegate is kept in a field so RemoveHandler in OnPageUnloaded can receive the same
        /// instance that was added.
        /// </summary>
        RoutedEventHandler _inputStartedEventHandler;
        private ServiceGenericPageViewModel _serviceGenericPageViewModel;
        private string _pageArea;

        public GenericPage()
        {
            _inputStartedEventHandler = new RoutedEventHandler(InputStartedHandler);
            AddHandler(Controls.Inputs.ExtTextBox.InputStartedEvent, _inputStartedEventHandler);
            AddHandler(BaseLabel.InputStartedEvent, _inputStartedEventHandler);

            InitializeComponent();
        }

        private void InputStartedHandler(object sender, RoutedEventArgs e)
        {
            // The service view model is null in verification mode or before loading. In that case,
            // or when OverrideShowInput returns false, the event keeps bubbling.
            if (_serviceGenericPageViewModel?.OverrideShowInput(e.OriginalSource as Interfaces.UI.Interfaces.IBaseInput) == true)
            {
                e.Handled = true;
            }
        }

        public override string PageArea => _pageArea;

        protected override void OnPageLoaded()
        {
            IInitializableModel model;
            if (PageParameter != null)
            {
                _pageArea = PaymentEnums.PageAreaTypes.Verification.ToString();
                Timeout = 240;
                // Variables["verification_id"] must hold a boxed long; any other type makes the
                // unboxing cast throw.
                model = new VerificationGenericPageViewModel((long)Variables["verification_id"], PageParameter.SelectedVerificationType);
            }
            else
            {
                _pageArea = PaymentEnums.PageAreaTypes.Common.ToString();
                model = _serviceGenericPageViewModel = VariableCachedData.ModelFor<ServiceGenericPageViewModel>();
                ValidationInvoker = (IValidationInvoker)model;
            }
            // DataContext is assigned before Initialize, so bindings already point at the model
            // while it initializes.
            DataContext = model;
            model.Initialize();
        }

        protected override void OnPageUnloaded()
        {
            ((IUninitializableModel)DataContext)?.Uninitialize();

            RemoveHandler(Controls.Inputs.ExtTextBox.InputStartedEvent, _inputStartedEventHandler);
            RemoveHandler(BaseLabel.InputStartedEvent, _inputStartedEventHandler);
        }
    }
}
