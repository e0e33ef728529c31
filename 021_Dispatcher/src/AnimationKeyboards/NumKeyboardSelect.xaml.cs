using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Interfaces.ClientService;

using Garvifen.BusinessObjects.GenericPageProperties;

using Utilities.ExtensionHelpers;

namespace Dispatcher.AnimationKeyboards
{
    /// <summary>
    /// Number keyboard with a choice list: the services of "genericServiceItems" whose name starts
    /// with the typed number are listed. A picked service (GenericServiceItem) or, with Next, the
    /// complete typed number (string) is handed to the next callback.
    /// </summary>
    public partial class NumKeyboardSelect
    {
        public NumKeyboardSelect()
        {
            InitializeComponent();
            ServiceItems.PropertyChanged += ServiceItemsPropertyChanged;
        }

        protected override void OnShowKeyboard(Dictionary<string, object> parameters, IClientService clientService)
        {
            var items = (parameters.SafeValue("genericServiceItems") as GenericServiceItems)?.Items;

            ServiceItems.GenericServiceItem = null;
            ServiceItems.GenericServicesItems = items;
            ServiceItems.Visibility = items?.Any() == true ? Visibility.Visible : Visibility.Collapsed;

            NumPad.AttachedControl = AttachedControl;
        }

        protected override void OnHideKeyboard()
        {
            NumPad.AttachedControl = null;
        }

        protected override void OnAttachedTextChanged()
        {
            ServiceItems.LoadGenericServiceItems(AttachedControl?.Text);
        }

        private void ServiceItemsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "GenericServiceItem" || Visibility != Visibility.Visible)
                return;

            var item = ServiceItems.GenericServiceItem;
            if (item != null)
            {
                Complete(item);
            }
        }
    }
}
