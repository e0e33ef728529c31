/*
 * Describes the kiosk UI controller. It exposes the current page and flags saying which kind of
 * page is shown. It loads pages by name or by kind, opens dialogs, message boxes, popups and
 * timers, and reacts to display device changes. It extends INotifyPropertyChanged, so WPF bindings
 * can follow its properties. ScreenPage is typed as IPage, which ties page timeouts and validation
 * hooks to this manager.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Interfaces.ClientService;
using Interfaces.Device.Display;
using Interfaces.Event.Dialog;
using Interfaces.UI.Interfaces;
using Garvifen.BusinessObjects.Service;

namespace Interfaces.UI
{
    public interface IUIManager : INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// DisplayDeviceChanged below has the (object, DisplayDevicesChangedEventArgs) shape of
        /// this event's handler, so it can be subscribed to such an event directly.
        /// </summary>
        event EventHandler<DisplayDevicesChangedEventArgs> DisplayDevicesChanged;

        #endregion

        #region Properties

        bool IsUserActive { get; }

        IPage ScreenPage { get; }
        
        string ScreenPageName { get; }
        
        bool IsAnimationsEnabled { get; }
        
        bool IsCurrentServicesPage { get; }
        
        bool GarlandsAnimationsIsEnabled { get; }

        bool IsStartOrDefaultPage { get; }

        Uri SkinResourceDictionaryUri { get; }

        bool IsDefaultPage { get; }

        bool IsServicesPage { get; }

        bool IsServiceMenuPage { get; }
        /// <summary>
        /// This is the only settable property; all the others here are read-only.
        /// </summary>
        bool IsUiWindowIsInitialized { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Only page and showTimer are required. A call such as LoadPage(name, true) also closes an
        /// open dialog, because needCloseDialogWindow defaults to true.
        /// </summary>
        void LoadPage(string page, bool showTimer, bool isBackProcess = false, bool reloadPage = false, bool needCloseDialogWindow = true);

        void LoadStartPage();

        void LoadServiceDisabledPage();

        void LoadServicesPage();

        void LoadGroup(int groupId);

        void LoadStartVerificationPage(object args);

        void CloseDialog();

        void ShowMessageBox(UIElement box);

        void ShowNote(string uid);

        void OpenButtonView(ButtonInfo button);

        void ShowRequisitesBox(IClientService clientService);

        void ShowValidationWindow();

        [Obsolete]
        void NotifyScreenContentChanged();

        void ShowTextMessageBox(int tagUid, int timeout = 10);

        /// <summary>
        /// The two overloads differ by their first argument: an int tag uid or a literal string
        /// message. ShowInfoMessageBox(5) picks the int overload and uses a timeout of 10.
        /// </summary>
        void ShowInfoMessageBox(int tagUid, int timeout = 10, bool isErrorMessage = false,
            Action okAction = null, Action unloadAction = null);

        void ShowInfoMessageBox(string message, int timeout = 10, bool isErrorMessage = false,
            Action okAction = null, Action unloadAction = null);

        /// <summary>
        /// The rich variant defaults to a 30 timeout, where the plain info boxes default to 10.
        /// </summary>
        void ShowRichInfoMessageBox(string message, int timeout = 30, Action okAction = null, Action unloadAction = null);

        void ShowLanguageSelectionPopupBox(int timeout = 20);

        void StartTimer(int timeout = 30);
        bool CheckIfYouNeedToVerifyClientForChangeService(IClientService clientService, Action addService);
        void DisplayDeviceChanged(object sender, DisplayDevicesChangedEventArgs e);
        void SelectPaySumMessageBox(decimal paySum);
        void LoadFinTelVerificationPage(bool usePush = true);

        void ShowExceededMaxNonIdentifiedSumMessageBox(int timeout = 30);

        void NotifySkinChanged();

        void OpenButtonViewWithGoToServices(ButtonInfo button);

        void ShowServiceDisabledMessage();        

        void ShowInfoMessageBoxWithTryTranslate(string text, int timeout = 30, bool showButtons = true, bool isErrorMessage = false, bool returnToDefaultPage = false,
            Action closeAction = null, bool blurBackground = true, Action okAction = null);

        void ShowDialogWindowMessageBox(string text, int timeout = 30, bool isErrorMessage = false, bool blurBackground = true, Action approve = null, Action reject = null, Action timeoutAction = null, bool useGreenYesButton = false);

        /// <summary>
        /// Unlike LoadPage, this returns a bool.
        /// </summary>
        bool LoadPopupPage(string page);

        void ShowFillInYourCardNumberQuicklyPopup(int timeout = 30, bool blurBackground = true);
        void UpdateServiceView();

        #endregion
    }
}
