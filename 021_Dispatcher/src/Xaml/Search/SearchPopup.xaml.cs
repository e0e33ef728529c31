using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Service;

namespace Dispatcher.Xaml.Search
{
    /// <summary>
    /// Search of the services list (the search button of MultiplyServicesShow): the services and grouping buttons of
    /// every group whose name holds the typed text; a chosen one is opened as a click on its button would.
    /// </summary>
    public partial class SearchPopup
    {
        public SearchPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The items whose name holds the text, case ignored, each once; none for an empty text.
        /// </summary>
        public static List<ServiceInfo> Find(IEnumerable<ServiceInfo> services, string text)
        {
            if (string.IsNullOrWhiteSpace(text) || services == null)
                return new List<ServiceInfo>();

            return services.Where(s => s?.Name != null && s.Name.IndexOf(text.Trim(), StringComparison.InvariantCultureIgnoreCase) >= 0)
                           .GroupBy(s => new { s.ID, IsButton = s.ButtonInfo != null })
                           .Select(g => g.First())
                           .ToList();
        }

        private void TbxSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_services == null)
            {
                // Read once a popup: the services of every group for the chosen payment method.
                var serviceManager = DBContext.ServiceManager;
                var clientServiceContext = ModuleContext.ClientServiceContext;
                _services = serviceManager.Groups.SelectMany(g =>
                    serviceManager.GetServicesForGroup(g.GroupID, clientServiceContext.PayMethod, clientServiceContext.WithoutPayMethod)
                    ?? new List<ServiceInfo>()).ToList();
            }

            FoundServices.ItemsSource = Find(_services, TbxSearch.Text);
        }

        private List<ServiceInfo> _services;

        private void ServiceClick(object sender, RoutedEventArgs e)
        {
            if (!((sender as FrameworkElement)?.DataContext is ServiceInfo service))
                return;

            UIDispatcher.CloseDialogWindow();
            UIDispatcher.ShowServiceOrButton(service);
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
