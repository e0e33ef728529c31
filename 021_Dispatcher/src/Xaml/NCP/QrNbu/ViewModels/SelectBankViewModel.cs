/*
 * Builds the pageable bank list for the QR payment flow from the JSON held in the NCP context, and
 * passes the chosen bank to the confirm page. LoadBanks runs from the constructor. It deserializes
 * the response, appends the shared QR payload to each emitter's deeplink and attaches a locally
 * stored image where one is found. When an emitter has media id 0 and no stored media, it starts a
 * background media download. Selecting a bank stores it in NCPContext.NcpContextData and loads
 * QrNbuConfirm, and searching opens SearchPopup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using Dispatcher.Xaml.NCP.ViewModels;
using Interfaces.ClientService;
using Interfaces.DB;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.QrNbu.Response;
using Utilities;

namespace Dispatcher.Xaml.NCP.QrNbu.ViewModels
{
    public class SelectBankViewModel : PageVM
    {
        public virtual int ItemsOnPage => 20;

        public INCPContext NCPContext => ClientServiceContext.NCPContext;

        public ICommand SelectBankCommand { get; set; }

        public ICommand SearchBankCommand { get; set; }

        public IDBMultimediaManager MultimediaDb = DependencyManager.Resolve<IDBMultimediaManager>();

        public SelectBankViewModel()
        {
            // Starts as an empty list, so the bindings have a list even when LoadBanks returns
            // early or fails.
            Banks = new PagingItems<BankItem>(new List<BankItem>(), ItemsOnPage);
            SelectBankCommand = new RelayCommand(SelectBankCommandExecute);
            SearchBankCommand = new RelayCommand(SearchBankCommandExecute);
            LoadBanks();
        }

        public PagingItems<BankItem> Banks { get; set; }

        public List<BankItem> BanksData { get; set; }

        public void LoadBanks()
        {
            // With no data, BanksData stays null and Banks stays the empty list.
            if(string.IsNullOrEmpty(NCPContext?.DataResult))
                return;
            try
            {
                var qrList = JsonConvert.DeserializeObject<QrNbuResponse>(NCPContext.DataResult);
                if(qrList == null)
                    return;
                var banks = new List<BankItem>();
                var requiredDbMedia = false;
                foreach (var item in qrList.Emitters)
                {
                    // The emitters are deserialized fresh on each load, so the payload is appended
                    // once; a link "x?d=" with payload "P" becomes "x?d=P".
                    item.DeeplinkUrl = item.DeeplinkUrl + qrList.QrBase64Payload;

                    Multimedia multimedia = MultimediaDb.GetMultimedia(item.DispatcherMultimediaId);
                    System.Windows.Media.Imaging.BitmapImage media = null;
                    // Only a missing id (0) asks for a download. An emitter with a nonzero id that
                    // is not stored locally just gets a null image.
                    if (multimedia == null && item.DispatcherMultimediaId == 0)
                    {
                        requiredDbMedia = true;
                    }
                    if (multimedia != null)
                    {
                        media = new System.Windows.Media.Imaging.BitmapImage(new Uri(multimedia.LocalPath));
                    }

                    banks.Add(new BankItem { BankImage = media, Emitter = item });
                }

                if (requiredDbMedia)
                {
                    // The download runs off the UI thread, and the images already built here are
                    // not rebuilt afterwards.
                    Run.OnBackgroundThread(() =>
                    {
                        ModuleContext.RemoteController.DownloadVerificationMultimedia();
                    });
                }
                BanksData = banks;
                Banks = new PagingItems<BankItem>(banks, ItemsOnPage);
                NotifyPropertyChanged(nameof(Banks));
            }
            catch(Exception e)
            {
                Logger.Error(e);
            }
        }

        public void SelectBankCommandExecute(object bank)
        {
            var selectedBank = bank as BankItem;
            if(selectedBank == null)
                return;
            try
            {
                // Set before the confirm page is created, because that page's view model looks for
                // a BankItem in NcpContextData.
                NCPContext.NcpContextData = selectedBank;
                UIDispatcher.LoadPage(new QrNbu.QrNbuConfirm(), true);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        public void SearchBankCommandExecute(object param)
        {
            // SearchPopup creates its own SearchPageViewModel, so the bank JSON is loaded again
            // rather than reusing BanksData from this instance.
            UIDispatcher.ShowMessageBox(new SearchPopup(), 60, true, false, true);
        }
    }
}
