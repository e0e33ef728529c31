/*
 * Code-behind for the train selection page. On initialization it takes a TrainSelectVM from
 * VariableCachedData and uses it as DataContext. Validation results drive navigation: success
 * opens the seat selection page, while a failure or timeout shows a message. The back button drops
 * the cached view model before going back, and the scroll buttons move the visible window of the
 * train list.
 */
using System.Windows;
using System.Windows.Input;

using Dispatcher.Helpers;
using Dispatcher.Controls;
using Garvifen.BusinessObjects.Validation;
using Dispatcher.Controls.Primitive;

namespace Dispatcher.Xaml.TicketsUA
{
    public partial class TicketsUASelectTrainClass : Page
    {
        private TrainSelectVM viewModel;

        public TicketsUASelectTrainClass()
        {
            InitializeComponent();
            
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Kept both as DataContext and in a field, since the scroll handlers call the view
            // model directly.
            DataContext = viewModel = VariableCachedData.ModelFor<TrainSelectVM>();
        }

        public override void ValidationChanged(ValidationResult result)
        {
            // Statuses other than Success, Fail and Timeout change nothing.
            switch (result.Status)
            {
                case ValidationStatus.Success:
                    UIDispatcher.LoadPage("TicketsUA/SeatSelect");
                    break;

                case ValidationStatus.Fail:
                case ValidationStatus.Timeout:
                    UIDispatcher.ShowValidationFailedMessage();
                    break;
            }
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            // Cleared before navigating back, so this view model is removed from the cache.
            VariableCachedData.InvalidateCache<TrainSelectVM>();
            UIDispatcher.GoToPreviousPage();
        }

        private void ScrollDown(object sender, MouseButtonEventArgs e)
        {
            viewModel.ScrollDown();
        }

        private void ScrollUp(object sender, MouseButtonEventArgs e)
        {
            viewModel.ScrollUp();
        }
    }
}
