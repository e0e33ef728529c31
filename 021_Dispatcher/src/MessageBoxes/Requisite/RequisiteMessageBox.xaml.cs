using System;
using System.Windows;
using Dispatcher.Helpers;
using System.Collections.Generic;
using System.Linq;
using Interfaces.ClientService;

namespace Dispatcher.MessageBoxes.Requisite
{
    /// <summary>
    /// The requisites of a service (its display requisites, by priority). IsForPopup: shown over another dialog, closing only itself.
    /// </summary>
    public partial class RequisiteMessageBox
    {
        public RequisiteMessageBox()
        {
            InitializeComponent();
        }

        private IClientService _clientService;

        public IClientService ClientService
        {
            get { return _clientService; }
            set
            {
                _clientService = value;
                // Requisites without a priority go last, and equal priorities keep their order.
                // Names marked as uid that hold a number are translated; others show as they are.
                // A null service leaves the list empty.
                Requisites.ItemsSource = value?.DisplayRequisites
                    .OrderBy(r => r.Priority ?? int.MaxValue)
                    .Select(r => new KeyValuePair<string, string>(
                        r.IsUid && int.TryParse(r.Name, out var uid) ? LanguageContext.Translate(uid) : r.Name, r.Value))
                    .ToList();
            }
        }

        public bool IsForPopup
        {
            get { return IsPopupForPopup; }
            set { IsPopupForPopup = value; }
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            // A box shown over another dialog closes only itself.
            if (IsForPopup)
                UIDispatcher.CloseDialogWindowForPopup();
            else
                UIDispatcher.CloseDialogWindow();
        }
    }
}
