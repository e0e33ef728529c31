using System;
using System.ComponentModel;
using System.Windows;
using Dispatcher.Commands;
using Dispatcher.MessageBoxes;
using Interfaces.ClientService;
using Interfaces.Device.Display;
using Interfaces.UI;
using Interfaces.UI.Interfaces;
using Garvifen.BusinessObjects.Service;

namespace Dispatcher.Helpers
{
    /// <summary>
    /// The modules' view of the user interface (IUIManager, registered by DependencyConfigurator):
    /// each call is handed on to UIDispatcher, which drives the main window.
    /// </summary>
    public class UIManager : IUIManager
    {
        /// <summary>
        /// Raised only by DisplayDeviceChanged, which passes on the sender it is given.
        /// </summary>
        public event EventHandler<DisplayDevicesChangedEventArgs> DisplayDevicesChanged;

        /// <summary>
        /// Raised for ScreenPage by NotifyScreenContentChanged and for the skin properties by
        /// NotifySkinChanged. No other property raises a change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>A customer is using the kiosk while any page but the start or default page is shown.</summary>
        public bool IsUserActive => !UIDispatcher.IsStartOrDefaultPage;

        public IPage ScreenPage => UIDispatcher.ScreenPage;

        public string ScreenPageName => UIDispatcher.CurrentPage;

        /// <summary>
        /// False when there is no skin manager or no active skin.
        /// </summary>
        public bool IsAnimationsEnabled => UIDispatcher.SkinManager?.ActiveSkin?.AnimationsEnabled ?? false;

        /// <summary>
        /// True only on the single services page. IsServicesPage also counts the multiple services
        /// page.
        /// </summary>
        public bool IsCurrentServicesPage => UIDispatcher.CurrentPage == UIDispatcher.ServicesPage;

        public bool GarlandsAnimationsIsEnabled => UIDispatcher.SkinManager?.GarlandsAnimationsIsEnabled ?? false;

        public bool IsStartOrDefaultPage => UIDispatcher.IsStartOrDefaultPage;

        /// <summary>
        /// Null when there is no skin manager or no active skin.
        /// </summary>
        public Uri SkinResourceDictionaryUri => UIDispatcher.SkinManager?.ActiveSkin?.ResourceDictionaryUri;

        public bool IsDefaultPage => UIDispatcher.IsDefaultPage;

        public bool IsServicesPage => UIDispatcher.CurrentPage == UIDispatcher.ServicesPage || UIDispatcher.CurrentPage == UIDispatcher.MultipleServicesPage;

        public bool IsServiceMenuPage => UIDispatcher.IsServiceMenuPage;

        /// <summary>
        /// Set by callers; this class never reads it.
        /// </summary>
        public bool IsUiWindowIsInitialized { get; set; }

        public void LoadPage(string page, bool showTimer, bool isBackProcess = false, bool reloadPage = false, bool needCloseDialogWindow = true)
        {
            // UIDispatcher takes showTimer after reloadPage, so the order differs from this
            // signature.
            UIDispatcher.LoadPage(page, isBackProcess, reloadPage, showTimer, null, null, needCloseDialogWindow);
        }

        public void LoadStartPage() => UIDispatcher.LoadStartPage();

        /// <summary>
        /// Does the same as ShowServiceDisabledMessage.
        /// </summary>
        public void LoadServiceDisabledPage() => UIDispatcher.ShowServiceDisabledMessage();

        public void LoadServicesPage() => UIDispatcher.LoadServicesPage();

        public void LoadGroup(int groupId) => UIDispatcher.LoadGroup(groupId);

        /// <summary>
        /// The command and the message boxes created below are WPF objects, so these calls are run
        /// on the UI thread.
        /// </summary>
        public void LoadStartVerificationPage(object args) => Utilities.Run.OnUiThread(null, () => WindowCommands.LoadStartVerificationPage.Execute(args));

        public void CloseDialog() => UIDispatcher.CloseDialogWindow();

        public void ShowMessageBox(UIElement box) => UIDispatcher.ShowMessageBox(box);

        public void ShowNote(string uid) => UIDispatcher.ShowNote(uid);

        public void OpenButtonView(ButtonInfo button) => UIDispatcher.OpenButtonView(button);

        public void ShowRequisitesBox(IClientService clientService) => UIDispatcher.ShowRequisitesBox(clientService);

        public void ShowValidationWindow() => UIDispatcher.ShowValidationWindow();

        [Obsolete]
        public void NotifyScreenContentChanged() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ScreenPage)));

        public void ShowTextMessageBox(int tagUid, int timeout = 10) => UIDispatcher.ShowTextMessageBox(tagUid, timeout);

        public void ShowInfoMessageBox(int tagUid, int timeout = 10, bool isErrorMessage = false, Action okAction = null, Action unloadAction = null)
        {
            UIDispatcher.ShowInfoMessageBox(tagUid, timeout, isErrorMessage, okAction: okAction, unloadAction: unloadAction);
        }

        public void ShowInfoMessageBox(string message, int timeout = 10, bool isErrorMessage = false, Action okAction = null, Action unloadAction = null)
        {
            UIDispatcher.ShowInfoMessageBox(message, timeout, isErrorMessage: isErrorMessage, okAction: okAction, unloadAction: unloadAction);
        }

        public void ShowRichInfoMessageBox(string message, int timeout = 30, Action okAction = null, Action unloadAction = null)
        {
            UIDispatcher.ShowRichInfoMessageBox(message, timeout, okAction: okAction, unloadAction: unloadAction);
        }

        public void ShowLanguageSelectionPopupBox(int timeout = 20)
        {
            Utilities.Run.OnUiThread(null, () => UIDispatcher.ShowMessageBox(new LanguageSelectionPopup(), timeout));
        }

        public void StartTimer(int timeout = 30) => UIDispatcher.StartTimer(timeout);

        public bool CheckIfYouNeedToVerifyClientForChangeService(IClientService clientService, Action addService)
        {
            return UIDispatcher.CheckIfYouNeedToVerifyClientForChangeService(clientService, addService);
        }

        public void DisplayDeviceChanged(object sender, DisplayDevicesChangedEventArgs e) => DisplayDevicesChanged?.Invoke(sender, e);

        public void SelectPaySumMessageBox(decimal paySum) => UIDispatcher.SelectPaySumMessageBox(paySum);

        public void LoadFinTelVerificationPage(bool usePush = true) => UIDispatcher.LoadFinTelVerificationPage(usePush: usePush);

        public void ShowExceededMaxNonIdentifiedSumMessageBox(int timeout = 30)
        {
            Utilities.Run.OnUiThread(null, () => UIDispatcher.ShowMessageBox(new ExceededMaxNonIdentifiedSumMessageBox(), timeout));
        }

        /// <summary>
        /// Call after the active skin changes, so bindings to these three properties read them
        /// again.
        /// </summary>
        public void NotifySkinChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAnimationsEnabled)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GarlandsAnimationsIsEnabled)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SkinResourceDictionaryUri)));
        }

        public void OpenButtonViewWithGoToServices(ButtonInfo button) => UIDispatcher.OpenButtonViewWithGoToServices(button);

        public void ShowServiceDisabledMessage() => UIDispatcher.ShowServiceDisabledMessage();

        public void ShowInfoMessageBoxWithTryTranslate(string text, int timeout = 30, bool showButtons = true, bool isErrorMessage = false, bool returnToDefaultPage = false,
            Action closeAction = null, bool blurBackground = true, Action okAction = null)
        {
            UIDispatcher.ShowInfoMessageBoxWithTryTranslate(text, timeout, showButtons, isErrorMessage, returnToDefaultPage, closeAction, blurBackground, okAction);
        }

        public void ShowDialogWindowMessageBox(string text, int timeout = 30, bool isErrorMessage = false, bool blurBackground = true, Action approve = null, Action reject = null,
            Action timeoutAction = null, bool useGreenYesButton = false)
        {
            UIDispatcher.ShowDialogWindowMessageBox(text, timeout, isErrorMessage, blurBackground, approve, reject, timeoutAction, useGreenYesButton);
        }

        public bool LoadPopupPage(string page) => UIDispatcher.LoadPopupPage(page);

        public void ShowFillInYourCardNumberQuicklyPopup(int timeout = 30, bool blurBackground = true) => UIDispatcher.ShowFillInYourCardNumberQuicklyPopup(timeout, blurBackground);

        /// <summary>Shows the reloaded services: the services page is loaded again.</summary>
        public void UpdateServiceView() => Utilities.Run.OnUiThread(null, UIDispatcher.LoadServicesPage);
    }
}
