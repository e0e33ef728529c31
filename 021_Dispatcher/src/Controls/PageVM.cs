using System;
using System.ComponentModel;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.ClientService.Data;
using log4net;
using Utilities;

namespace Dispatcher.Controls
{
    /// <summary>
    /// Base of the page models (a page's DataContext). The page calls Load and Unload as it is loaded
    /// and unloaded, and hands its dialog results on to DialogOK, DialogAccept and DialogReject.
    /// While loaded, the model hears the parsed barcodes and the NFC card reads.
    /// </summary>
    public class PageVM : INotifyPropertyChanged
    {
        /// <summary>The wait message shown while WrapToLoadingWindow runs its work.</summary>
        private const int WaitMessageUid = 2260;

        public static readonly ILog Logger = LogManager.GetLogger("PageVM");

        public static IClientServiceContext ClientServiceContext => ModuleContext.ClientServiceContext;

        public static IClientServiceManager ClientServiceManager => ModuleContext.ClientServiceManager;

        public static IServiceVariableProxy Variables => ModuleContext.AllVariables;

        public static IServiceVariableProxy UserVariables => ClientServiceContext.UserVariables;

        public static IClientService ClientService => ClientServiceManager.CurrentItem;

        public static IServiceDictionary ServiceDictionary => ModuleContext.ServiceDictionary;

        public static Interfaces.RequisitesValidation.IRequisitesValidator RequisitesValidator => ModuleContext.RequisitesValidator;

        /// <summary>The account (card) number entered for the payment: the "acc_number" user variable.</summary>
        public string AccountNumber
        {
            get { return UserVariables["acc_number"] as string; }
            set { UserVariables["acc_number"] = value; }
        }

        /// <summary>The text that shows the current payment (its service's DisplayData).</summary>
        public string DisplayData
        {
            get { return ClientService?.DisplayData; }
            set { if (ClientService != null) ClientService.DisplayData = value; }
        }

        /// <summary>The card number entered for a transfer: the "card_number" user variable.</summary>
        public string CardNumber
        {
            get { return UserVariables["card_number"] as string; }
            set { UserVariables["card_number"] = value; }
        }

        /// <summary>The client's phone number: the "tel_number" user variable.</summary>
        public string PhoneNumber
        {
            get { return UserVariables["tel_number"] as string; }
            set { UserVariables["tel_number"] = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Set when the page is to be passed over: the page then skips its own load steps.</summary>
        public bool NeedSkipThisPage { get; set; }

        /// <summary>True keeps the NFC "fill in your card number" popup from showing over this page.</summary>
        public virtual bool SuppressNfcPopup => false;

        public virtual void Load()
        {
            BarcodeParserHelper.BarcodeParsed += BarcodeParsed;
            var nfcReader = ModuleContext.Settings.DeviceSettings.UseNfcReader ? ModuleContext.NfcReader : null;
            if (nfcReader != null)
                nfcReader.CardInserted += CardReaderOnCardInserted;
        }

        public virtual void Unload()
        {
            BarcodeParserHelper.BarcodeParsed -= BarcodeParsed;
            var nfcReader = ModuleContext.Settings.DeviceSettings.UseNfcReader ? ModuleContext.NfcReader : null;
            if (nfcReader != null)
                nfcReader.CardInserted -= CardReaderOnCardInserted;
        }

        public virtual void DialogOK(object sender)
        {
            Logger.DebugFormat("Не назначенное событие OK от {0}", sender);
        }

        public virtual void DialogAccept(object sender)
        {
            Logger.DebugFormat("Не назначенное событие Accept от {0}", sender);
        }

        public virtual void DialogReject(object sender)
        {
            Logger.DebugFormat("Не назначенное событие Reject от {0}", sender);
        }

        protected virtual void CardReaderOnCardInserted(object sender, CommandResult<CardData> e) { }

        protected virtual void BarcodeParsed(object sender, BarcodeParsedEventArgs e) { }

        /// <summary>
        /// Shows the wait window, runs longTermFunc on a background thread, then hands its result to
        /// completeCallback on the UI thread (the callback closes the wait window or loads the next page).
        /// </summary>
        public static void WrapToLoadingWindow<T>(Func<T> longTermFunc, Action<T> completeCallback)
        {
            UIDispatcher.StopTimer();
            UIDispatcher.ShowWaitWindow(WaitMessageUid);
            Run.OnBackgroundThread(() =>
            {
                var result = default(T);
                try
                {
                    result = longTermFunc();
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                }
                Run.OnUiThread(null, () =>
                {
                    UIDispatcher.StartTimer();
                    completeCallback(result);
                });
            });
        }

        public static void WrapToLoadingWindow<T>(Func<T> longTermFunc, Action completeCallback)
        {
            WrapToLoadingWindow(longTermFunc, result => completeCallback());
        }

        /// <summary>
        /// As above; endTaskCallback then runs on the UI thread after completeCallback.
        /// </summary>
        public static void WrapToLoadingWindow<T>(Func<T> longTermFunc, Action<T> completeCallback, Action endTaskCallback)
        {
            WrapToLoadingWindow(longTermFunc, result =>
            {
                completeCallback(result);
                endTaskCallback?.Invoke();
            });
        }

        protected virtual void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
