using System;
using System.Windows;
using Dispatcher.Helpers;
using Dispatcher.Context;
using Garvifen.BusinessObjects.Ad;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// The ad of an ad place for the current service, in a dialog.
    /// </summary>
    public partial class AdvertisementPopup
    {
        public AdvertisementPopup(AdPlace adPlace)
        {
            InitializeComponent();
            AdContainer.SetParams(adPlace, ModuleContext.ClientServiceContext.CurrentServiceID);
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
