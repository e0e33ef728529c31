using System;
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Validation;
using Interfaces.UI.Interfaces;

namespace Dispatcher.Xaml.TicketsUA
{
    /// <summary>
    /// Entry page of the railway tickets service: the stations of the trip, picked on the
    /// autocomplete keyboard from the route lists of the three languages, and the dispatch date.
    /// Next validates them; the reply leads to the train list.
    /// </summary>
    public partial class TicketsUaEnter : Page
    {
        private TicketsUaEnterVm viewModel;

        public TicketsUaEnter()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            DataContext = viewModel = VariableCachedData.ModelFor<TicketsUaEnterVm>();
        }

        private void StationGotFocus(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ShowAutoCompleteKeyboard((ITextInput)sender, viewModel.UaRoutes, viewModel.RuRoutes, viewModel.EnRoutes);
        }

        /// <summary>
        /// The validated trip's reply holds its trains: the train list goes on with them.
        /// </summary>
        protected override void ValidationComplete(ValidationParam parameters)
        {
            UIDispatcher.LoadPage("TicketsUA/SelectTrainView");
        }
    }
}
