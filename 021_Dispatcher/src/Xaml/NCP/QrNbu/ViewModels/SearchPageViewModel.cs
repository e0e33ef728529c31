/*
 * Filters the bank list, loaded by the SelectBankViewModel base, by bank name, showing eight banks
 * per page instead of twenty.
 */
using System;
using System.Linq;
using Dispatcher.Context;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using Dispatcher.Xaml.NCP.ViewModels;
using Interfaces.DB;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.QrNbu.Response;
using Utilities;

namespace Dispatcher.Xaml.NCP.QrNbu.ViewModels
{
    public class SearchPageViewModel : SelectBankViewModel
    {
        private bool _searchInProgress;

        /// <summary>
        /// The base constructor reads this virtual property, so even the first pages it builds hold
        /// 8 items.
        /// </summary>
        public override int ItemsOnPage => 8;

        public void Search(string searchKey)
        {
            if (_searchInProgress)
                return;
            _searchInProgress = true;
            try
            {
                // An empty or null key restores the full loaded list.
                if (string.IsNullOrEmpty(searchKey))
                {
                    Banks = new PagingItems<BankItem>(BanksData, ItemsOnPage);
                    return;
                }

                // Case-insensitive substring match on Name, so the key "bank" matches "Test Bank"
                // and "BANKS".
                Banks = new PagingItems<BankItem>(BanksData?.Where(x => x.Name.IndexOf(searchKey, StringComparison.InvariantCultureIgnoreCase)>=0), ItemsOnPage);
            }
            finally
            {
                // Raised in finally, so the view refreshes on both paths, including the empty-key
                // return.
                NotifyPropertyChanged(nameof(Banks));
                _searchInProgress = false;
            }
        }
    }
}
