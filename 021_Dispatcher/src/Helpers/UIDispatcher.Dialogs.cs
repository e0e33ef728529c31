/*
 * Opens the kiosk's modal content: the service menu, wait and validation screens, XAML pages
 * loaded by name, and a family of message boxes. It works on two layers: the main dialog, set
 * through PopupContent and shown by MainWindow.ShowDialogMessage, and a second layer over an open
 * dialog, set through PopupForPopupContent and shown by MainWindow.ShowPopupDialogMessage. Most
 * public helpers translate a uid or text through ModuleContext.LanguageContext, build a box and
 * pass it to ShowMessageBox or ShowMessageBoxForPopup, which close what is open, blur the
 * background, start a closing timer and show the content. Control work is queued through
 * Run.OnUiThread, and MessageBoxTimer and MessageBoxForPopupTimer hold the close interval shared
 * by the boxes of each layer. Most paths catch and log exceptions instead of passing them to the
 * caller.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AppConfigurator;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.Ad;
using Dispatcher.Context;
using ClientServices;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Containers;
using Dispatcher.Controls.Helpers;
using Dispatcher.MessageBoxes;
using Dispatcher.ServiceMenu;
using Dispatcher.Validation;
using Dispatcher.Xaml;
using Dispatcher.Xaml.PhoneNumberVerification.PopUpConfirm;
using Dispatcher.Xaml.PhoneNumberVerification.PopupWindows;
using Dispatcher.Xaml.PhoneNumberVerification.PopupWindows.Models;
using Interfaces;
using Utilities;
using Garvifen.Dispatcher.Domain;
using TextBlock = System.Windows.Controls.TextBlock;

namespace Dispatcher.Helpers;
public static partial class UIDispatcher
{
    // ---------- Окно сервисного меню ---------- // 
    #region Сервисное меню
    public static void ShowServiceMenu()
    {
        // The menu opens only from the services, default or start page; a call made while any
        // other page is current is ignored without a message or a log entry.
        if ((CurrentPage == ServicesPage) ||
            (CurrentPage == DefaultPage) ||
            (CurrentPage == StartPage))
        {
            try
            {
                ServiceMenuAuthorization menuPage = new ServiceMenuAuthorization();
                // A locked login is checked before the page is loaded: the blocked text is shown
                // for 10 seconds in the UnavaibleMessage box through ShowMessage, the attempt is
                // logged, and the authorization page is never made current.
                if (menuPage.Authorizer.IsLoginLocked())
                {
                    ShowMessage("UnavaibleMessage", menuPage.BlockedText, 10);
                    Logger.Info(@"Попытка входа в заблокированое меню авторизации");
                    return;
                }
                // Reached only when the login is not locked; the authorization page built above is
                // the one loaded.
                LoadPage(menuPage, false);
            }
            catch (Exception e)
            {
                // Only the message is logged, so a failure while building the authorization page
                // or loading it leaves the current page as it was and does not reach the caller.
                Logger.Error(e.Message);
            }
        }
    }
    #endregion

    // ---------- Показать окно ожидания ---------- // 
    #region Показать окно ожидания

    public static void ShowWaitWindow(int uid)
    {
        // The uid is translated in the current language and the text overload does the showing, so
        // both forms behave alike.
        ShowWaitWindow(ModuleContext.LanguageContext.Translate(uid));
    }

    static public void ShowWaitWindow(string text)
    {
        // The work is queued on the UI thread at Normal priority because it creates a control and
        // assigns PopupContent.
        Run.OnUiThread(null, delegate
            {
                // A new WaitBox replaces whatever the main dialog held; unlike
                // ShowValidationWindow, MessageBoxTimer is left as it is, so a countdown already
                // running keeps its interval.
                PopupContent = new WaitBox() { Message = { Text = text } };
                // Shown without blur, and _isPopupBlured is not touched here.
                ShowDialogWindowWithoutBlur();
            }, DispatcherPriority.Normal);
    }

    public static void ShowWaitWindowForPopup(int uid)
    {
        ShowWaitWindowForPopup(ModuleContext.LanguageContext.Translate(uid));        
    }

    static public void ShowWaitWindowForPopup(string text)
    {
        Run.OnUiThread(null, delegate
            {
                // The second-layer form: the wait box goes over an open dialog, and the
                // parameterless ShowDialogWindowForPopup blurs the popup and sets _isPopupBlured.
                PopupForPopupContent = new WaitBox() { Message = { Text = text } };
                ShowDialogWindowForPopup();
            }, DispatcherPriority.Normal);
    }
    #endregion

    // ---------- Показать окно валидации ---------- // 
    #region Показать окно валидации

    static public bool PopupContentIsValidationScreen
    {
        // A type test, so a subclass of ValidationScreen counts as well.
        get { return PopupContent is ValidationScreen; }
    }

    static public void ShowValidationWindow()
    {
        // Repeated calls are cheap: a validation screen already shown is not rebuilt. The check
        // reads PopupContent on the calling thread, before the UI work is queued.
        if (PopupContent is ValidationScreen) return;

        Run.OnUiThread(null, delegate
            {
                PopupContent = new ValidationScreen();
                // The countdown started for an earlier box is stopped, so no close interval keeps
                // running while the validation screen is up.
                MessageBoxTimer.Stop();
                ShowDialogWindowWithoutBlur();
            }, DispatcherPriority.Normal);

        // AdTime is set to the current UTC time on the calling thread at each call that passes the
        // guard, whether or not the queued UI work has run yet.
        ModuleContext.ClientServiceManager.AdTime = DateTime.UtcNow;
    }


    static public void ShowValidationWindowForPopUp()
    {
        if (PopupForPopupContent is ValidationScreen) return;

        Run.OnUiThread(null, delegate
            {
                // The second-layer content is set and then its own timer, MessageBoxForPopupTimer,
                // is stopped; the main layer's timer is left alone.
                PopupForPopupContent = new ValidationScreen(); MessageBoxForPopupTimer.Stop();
                ShowDialogWindowForPopupWithoutBlur(); 
            }, DispatcherPriority.Normal);

        ModuleContext.ClientServiceManager.AdTime = DateTime.UtcNow;
    }
    #endregion

    // ---------- Показать окно сохранения ---------- // 
    #region Показать окно сохранения
    static public void ShowSavePaymentWindow()
    {
        Run.OnUiThread(null, delegate
            {
                // The SavePayment box goes through ShowMessageBox with its defaults: the open
                // dialog is closed, the window blurred and MessageBoxTimer started for 60 seconds.
                PopupContent = new SavePayments.SavePayment();
                ShowMessageBox(PopupContent);
            }, DispatcherPriority.Normal);
    }
    #endregion


    // ---------- Показать диалоговое окно ---------- // 
    #region Показать диалоговое окно

    static public void ShowDialogWindow(string page, bool blurBackground = true, bool useInvertedBackground = false)
    {
        // The page name becomes the pack URI "Dispatcher;Component/Xaml/{page}.xaml"; e.g. "Help"
        // loads Dispatcher;Component/Xaml/Help.xaml.
        Run.OnUiThread(null, delegate
        {
            try
            {
                // A null or empty page name keeps the current PopupContent and only shows it
                // again.
                if (!string.IsNullOrEmpty(page))
                {
                    // When the XAML root is not a FrameworkElement, the as-cast yields null and
                    // PopupContent becomes null; a missing resource makes LoadComponent throw,
                    // which the catch below logs.
                    PopupContent = Application.LoadComponent(new Uri("Dispatcher;Component/Xaml/" + page + ".xaml", UriKind.RelativeOrAbsolute)) as FrameworkElement;
                }
                // Hands over to the private ShowDialogWindow(bool, bool), which blurs only when
                // asked.
                ShowDialogWindow(blurBackground, useInvertedBackground);
            }
            catch (Exception e)
            {
                // Only the message is logged; nothing is shown and the caller is not told.
                Logger.Error(e.Message);
            }
        }, DispatcherPriority.Normal);

    }

    /// <summary>
    /// The loaded XAML must have a ParameterizedPage&lt;T&gt; root; any other root makes the cast
    /// throw InvalidCastException, which is logged and nothing is shown.
    /// </summary>
    static public void ShowDialogWindow<T>(string page, T parameter, bool blurBackground = true, bool useInvertedBackground = false)
        where T : IPageParameter
    {
        Run.OnUiThread(null, delegate
        {
            try
            {
                if (!string.IsNullOrEmpty(page))
                {
                    var p = (ParameterizedPage<T>)Application.LoadComponent(new Uri("Dispatcher;Component/Xaml/" + page + ".xaml", UriKind.RelativeOrAbsolute));
                    // The parameter is assigned after loading and before the page is shown, so the
                    // page has it by the time it is displayed.
                    p.PageParameter = parameter;
                    PopupContent = p;
                }
                ShowDialogWindow(blurBackground, useInvertedBackground);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }, DispatcherPriority.Normal);
    }

    static public void ShowDialogWindowForPopup(string page, bool blurBackground = true, bool useInvertedBackground = false)
    {
        Run.OnUiThread(null, delegate
        {
            try
            {
                if (!string.IsNullOrEmpty(page))
                {
                    // The same load as ShowDialogWindow, but the result becomes the second-layer
                    // content over the open dialog.
                    PopupForPopupContent = Application.LoadComponent(new Uri("Dispatcher;Component/Xaml/" + page + ".xaml", UriKind.RelativeOrAbsolute)) as FrameworkElement;
                }
                // Hands over to ShowDialogWindowForPopup(bool, bool), which blurs the popup only
                // when asked.
                ShowDialogWindowForPopup(blurBackground, useInvertedBackground);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }, DispatcherPriority.Normal);
    }

    static public void ShowDialogWindowForPopup<T>(string page, T parameter, bool blurBackground = true, bool useInvertedBackground = false)
        where T : IPageParameter
    {
        Run.OnUiThread(null, delegate
        {
            try
            {
                if (!string.IsNullOrEmpty(page))
                {
                    // As in the generic main-layer form, a root that is not a ParameterizedPage<T>
                    // throws here and the exception is logged.
                    var p = (ParameterizedPage<T>)Application.LoadComponent(new Uri("Dispatcher;Component/Xaml/" + page + ".xaml", UriKind.RelativeOrAbsolute));
                    p.PageParameter = parameter;
                    PopupForPopupContent = p;
                }
                ShowDialogWindowForPopup(blurBackground, useInvertedBackground);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }, DispatcherPriority.Normal);
    }


    /// <summary>
    /// The parameterless form always blurs the window and sets _isPopupBlured;
    /// ShowMessageBoxWithImage, ShowMessage, ShowPopupWithoutTimeout and the page overload of
    /// ShowMessageBox show their boxes through it.
    /// </summary>
    static void ShowDialogWindow()
    {
        _isPopupBlured = true;
        BlurWindow(true, false);
        MainWindow.ShowDialogMessage();
    }

    /// <summary>
    /// Only shows the main dialog: no blur, and _isPopupBlured keeps its value.
    /// </summary>
    static private void ShowDialogWindowWithoutBlur()
    {
        MainWindow.ShowDialogMessage();
    }

    /// <summary>
    /// Blur is applied and recorded only when blurBackground is true; both flags are passed on to
    /// MainWindow.ShowDialogMessage as given.
    /// </summary>
    static private void ShowDialogWindow(bool blurBackground, bool useInvertedBackground = false)
    {
        if (blurBackground)
        {
            _isPopupBlured = true;
            BlurWindow(true, false);
        }
        MainWindow.ShowDialogMessage(blurBackground, useInvertedBackground);
    }

    /// <summary>
    /// The second-layer counterpart of the parameterless ShowDialogWindow: it blurs the popup
    /// through BlurPopup and sets _isPopupBlured.
    /// </summary>
    static private void ShowDialogWindowForPopup()
    {
        _isPopupBlured = true;
        BlurPopup(true, false);
        MainWindow.ShowPopupDialogMessage();
    }

    /// <summary>
    /// Used by ShowValidationWindowForPopUp: the second layer is shown with no blur.
    /// </summary>
    static private void ShowDialogWindowForPopupWithoutBlur()
    {        
        MainWindow.ShowPopupDialogMessage();
    }

    /// <summary>
    /// This form calls BlurPopup when blurBackground is true but leaves _isPopupBlured as it was,
    /// unlike the parameterless form above.
    /// </summary>
    static private void ShowDialogWindowForPopup(bool blurBackground, bool useInvertedBackground = false)
    {
        if (blurBackground)
        {
            BlurPopup(true, false);
        }

        MainWindow.ShowPopupDialogMessage(blurBackground, useInvertedBackground);
    }
    #endregion

    // ---------- Показать MessageBox ---------- //
    #region Показать MessageBox

    public static BitmapImage GetBitmapImage(string path, BitmapCacheOption cacheOption = BitmapCacheOption.Default)
    {
        // Unlike the Show methods, a failure here is thrown to the caller; ShowMessageBoxWithImage
        // calls it inside its own try, so there the error is only logged.
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            throw new ArgumentException(@"Путь к изображению пустой или файл не существует");
        }
        var myBitmapImage = new BitmapImage();
        myBitmapImage.BeginInit();
        // Uri(string) accepts only an absolute path: a relative path that File.Exists finds still
        // throws UriFormatException here.
        myBitmapImage.UriSource = new Uri(path);
        // The cache option is applied before EndInit, the point at which BitmapImage uses it; with
        // OnLoad the file is read in full during EndInit.
        myBitmapImage.CacheOption = cacheOption;
        myBitmapImage.EndInit();
        // A frozen image is read-only and can be used from threads other than the one that created
        // it.
        myBitmapImage.Freeze();
        return myBitmapImage;
    }

    // Показывает MessageBox c картинкой, например, в случае неудачной оплаты
    static public void ShowMessageBoxWithImage(string imagePath, int timeout)
    {
        try
        {
            // The open dialog is closed first, so the image box replaces it instead of stacking on
            // it.
            CloseDialogWindow();

            // With an empty path the error is logged and the method returns after the dialog has
            // already been closed, so no dialog is left on screen.
            if (!string.IsNullOrEmpty(imagePath))
            {
                PopupContent = new MessageBoxImageClass { Picture = { Source = GetBitmapImage(imagePath) } };
            }
            else
            {
                Logger.Error(@"Путь для картинки MessageBox не задан");
                return;
            }

            // The timer is started before the box is shown; a timeout of zero or less becomes 1
            // second inside StartMessageBoxTimer.
            StartMessageBoxTimer(timeout);
            // The parameterless form, so this box always blurs the window.
            ShowDialogWindow();
        }
        catch (Exception e)
        {
            Logger.Error(e.Message);
        }
    }

    /// <summary>
    /// Unlike most helpers here, it does not go through Run.OnUiThread, so it loads and shows the
    /// page on whatever thread calls it.
    /// </summary>
    static public void ShowMessage(string page, string message, int timeout)
    {
        try
        {
            CloseDialogWindow();

            if (!string.IsNullOrEmpty(page))
            {
                // Message pages are loaded from the MessageBoxes folder, not from Xaml as the
                // dialog pages are.
                var newPage = Application.LoadComponent(new Uri("Dispatcher;Component/MessageBoxes/" + page + ".xaml", UriKind.RelativeOrAbsolute)) as FrameworkElement;
                // The text goes into the element named Message; if there is none, or it is not a
                // TextBlock, the message is dropped and the page is shown without it.
                var text = newPage?.FindName("Message") as TextBlock;
                if (text != null)
                {
                    text.SetFormattedText(message);
                }
                // With an empty page name PopupContent is not assigned here, but the timer is
                // still started and the dialog still shown.
                PopupContent = newPage;
            }

            StartMessageBoxTimer(timeout);
            ShowDialogWindow();
        }
        catch (Exception e)
        {
            Logger.Error(e.Message);
        }
    }


    /// <summary>
    /// TimerControl's timer is stopped first, so only MessageBoxTimer counts down for the box being
    /// shown.
    /// </summary>
    static public void StartMessageBoxTimer(int timeout = 30)
    {
        TimerControl.StopTimer();

        MessageBoxTimer.Stop();
        // The interval is in milliseconds and clamped to at least 1 second: 30 gives 30000, while
        // 0 or -5 give 1000. Stopping before setting it and starting after makes the count begin
        // from zero.
        MessageBoxTimer.Interval = TimeSpan.FromSeconds(timeout > 0 ? timeout : 1).TotalMilliseconds;
        MessageBoxTimer.Start();
    }

    /// <summary>
    /// Resumes with whatever Interval was last set; unlike the overload with a timeout, it does not
    /// stop TimerControl's timer.
    /// </summary>
    static public void StartMessageBoxTimer() // без тормоза
    {
        MessageBoxTimer.Start();
    }

    static public void StopMessageBoxTimer()
    {
        MessageBoxTimer.Stop();
    }

    /// <summary>
    /// The second-layer counterpart, with the same 1-second floor. It also stops TimerControl's
    /// timer, so opening a second-layer box stops that timer too.
    /// </summary>
    static public void StartMessageBoxForPopupTimer(int timeout = 30)
    {
        TimerControl.StopTimer();

        MessageBoxForPopupTimer.Stop();
        MessageBoxForPopupTimer.Interval = TimeSpan.FromSeconds(timeout > 0 ? timeout : 1).TotalMilliseconds;
        MessageBoxForPopupTimer.Start();
    }

    /// <summary> Отличие от ShowMessageBox в отсутствии таймера закрытия окна. </summary>
    static public void ShowPopupWithoutTimeout(BasePopupBox box)
    {
        try
        {
            // The open dialog is closed first, then the box is shown with the window blurred;
            // nothing here starts, stops or changes a timer.
            CloseDialogWindow();
            PopupContent = box;
            ShowDialogWindow();
        }
        catch (Exception e)
        {
            // The exception object is logged along with its message.
            Logger.Error(e.Message, e);
        }
    }

    /// <summary> Показывает UIElement в статичном попапе с таймаутом. </summary>
    /// <param name="showTimer">Count the timeout down on the window's timer, which the client sees</param>
    /// <param name="needBlurPopupContent">Blur the dialog content under the box too</param>
    /// <param name="needStartTimer">False starts no timer: the box stays until it is closed</param>
    /// <param name="suppressCardReader">A card read gives way to the card: it closes this box (its type joins CardreaderCloseDialogWindowTypes)</param>
    /// <param name="closeOnFinalPageLoad">False: loading the next page (the final one included) does not close the box</param>
    /// <param name="indepententWindow">The box stands on its own: page loads do not close it</param>
    static public void ShowMessageBox(UIElement messagebox, int timeout = 60, bool blurBackground = true, bool useAreYouHereTimer = false, bool closeDialogWindow = true,
        bool showTimer = false, bool needBlurPopupContent = false, bool needStartTimer = true,
        bool suppressCardReader = false, bool closeOnFinalPageLoad = true, bool indepententWindow = false)
    {
        // The main path behind almost every box in this file; the steps run on the calling thread,
        // and the wrappers call it from inside Run.OnUiThread.
        try
        {
            // With closeDialogWindow false the open content is not closed first and the new box
            // simply replaces PopupContent.
            if (closeDialogWindow)
            {
                CloseDialogWindow();
            }

            // The box's runtime type is recorded in CardreaderCloseDialogWindowTypes; a null box
            // is skipped, since GetType would throw on it. The type is added again on every such
            // call.
            if (suppressCardReader && messagebox != null)
            {
                CardreaderCloseDialogWindowTypes.Add(messagebox.GetType());
            }
            // The conditional applies to the whole OR, so the box is kept only when it is
            // independent or must survive page loads; with the defaults (false, true) the field is
            // cleared to null. Each call overwrites the box kept by the previous one.
            _popupKeptOnPageLoad = indepententWindow || !closeOnFinalPageLoad ? messagebox : null;

            // _isPopupBlured is set only when blurring; needBlurPopupContent also blurs the dialog
            // content under the box.
            if (blurBackground)
            {
                _isPopupBlured = true;
                BlurWindow(true, needBlurPopupContent);
            }

            // Set after the optional close and before any timer starts.
            PopupContent = messagebox;
            // One timer path is chosen: needStartTimer false stops MessageBoxTimer, so the box
            // stays open and the other timer flags are ignored; useAreYouHereTimer or showTimer
            // use StartTimer; otherwise MessageBoxTimer runs. With all defaults that is
            // StartMessageBoxTimer(60), a 60000 ms interval.
            if (!needStartTimer)
                StopMessageBoxTimer();
            else if (useAreYouHereTimer || showTimer)
                StartTimer(timeout);
            else
                StartMessageBoxTimer(timeout);

            // Only blurBackground is passed on, so useInvertedBackground is false for every box
            // shown this way.
            ShowDialogWindow(blurBackground);
        }
        catch (Exception e)
        {
            // Only the message is logged; a failure part way through can leave blur or timers set
            // by the steps already run.
            Logger.Error(e.Message);
        }
    }

    /// <summary>
    /// Shows a page of a dialog flow (the refund pages) as the dialog, closed after
    /// dialogCloseTimeout seconds. The dialog window has no close button and no footer of its own,
    /// so hideClose and selectFooterButton leave it as it is. The box is taken as object so that a
    /// call with four positional arguments (box, timeout, blurBackground, useAreYouHereTimer) keeps
    /// binding to the main overload.
    /// </summary>
    static public void ShowMessageBox(object messagebox, int dialogCloseTimeout, bool hideClose, bool selectFooterButton)
    {
        // The cast runs before the main overload's try, so an argument that is not a UIElement
        // throws InvalidCastException to the caller; null passes through. Only the timeout is
        // passed on, and every other setting takes the main overload's defaults.
        ShowMessageBox((UIElement)messagebox, dialogCloseTimeout);
    }

    private static void InheritPropsPageFromMainWindow(UIElement messagebox)
    {
        Page parent = messagebox as Page;
        if (parent == null) return;
        if (messagebox is Page page)
        {
            page.UseBarcodeReder = parent.UseBarcodeReder;
        }
    }

    /// <summary> Показывает UIElement в статичном попапе с таймаутом. </summary>
    static public void ShowMessageBoxForPopup(UIElement messagebox, int timeout = 60, bool blurBackground = true, bool useAreYouHereTimer = false)
    {
        // The second-layer path: only the second layer is closed first, and the main dialog under
        // it stays.
        try
        {
            // The argument true is passed to CloseDialogWindowForPopup before the new box is set.
            CloseDialogWindowForPopup(true);

            // A Page is marked as shown on the second layer before it is assigned.
            if(messagebox is Page page)
            {
                page.IsForPopup = true;
            }

            // A PopupBox gets its own flag as well; an element that is both kinds gets both flags.
            if (messagebox is PopupBox popupBox)
            {
                popupBox.IsPopupForPopup = true;
            }

            PopupForPopupContent = messagebox;
            // There is no option to show the box without a timer here: it uses either StartTimer
            // or the second-layer MessageBoxForPopupTimer, clamped to at least 1 second.
            if (useAreYouHereTimer)
                StartTimer(timeout);
            else
                StartMessageBoxForPopupTimer(timeout);

            // The blur, when asked for, is applied to the popup layer, not the main window.
            ShowDialogWindowForPopup(blurBackground);
        }
        catch (Exception e)
        {
            Logger.Error(e.Message);
        }
    }

    static public void ShowAdvertisementPopup(AdPlace adPlace = AdPlace.PopupWelcome, int timeout = 60, bool blurBackground = true, bool useAreYouHereTimer = false)
    {
        // Nothing is shown, and nothing is closed, when there is no ad for this place and the
        // current service.
        if (AdProvider.ContainsAdFor(adPlace, ModuleContext.ClientServiceContext.CurrentServiceID))
        {
            ShowMessageBox(new AdvertisementPopup(adPlace), timeout, blurBackground, useAreYouHereTimer);
        }
    }

    /// <summary> По-умолчанию показывает popup с таймаутом в секунды. </summary>
    /// <param name="uid"> Сообщение </param>
    static public void ShowNote(string uid)
    {
        // The string key is translated and set as formatted text; the box closes after 20 seconds,
        // not the usual 30 or 60.
        ShowMessageBox(new MessageBoxNote { Message = { FormattedText = ModuleContext.LanguageContext.Translate(uid) } }, 20);
    }


    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="page">Страница</param>
    /// <param name="uid">Сообщение</param>
    /// <param name="timeout">Таймаут</param>
    static public void ShowMessageBox(string page, int uid, string arg, int timeout, bool showButtons = true)
    {
        // The whole body runs on the UI thread, so it can be called from any thread.
        Run.OnUiThread(null, delegate
            {
                try
                {
                    CloseDialogWindow();                    

                    string message = String.Empty;

                    // A uid of 0 means no message: the page is shown with empty text.
                    if (uid != 0)
                    {
                        message = ModuleContext.LanguageContext.Translate(uid);
                        if (!String.IsNullOrEmpty(message))
                        {
                            // The translation is a format string filled with arg: "Balance {0}"
                            // with arg "15" gives "Balance 15". A translation such as "{1}" or
                            // "{x}" throws FormatException, which the catch below logs, so no box
                            // is shown.
                            message = String.Format(message, arg);
                        }
                    }

                    if (!string.IsNullOrEmpty(page))
                    {
                        // When the root is not a BasePopupBox, the as-cast yields null and
                        // PopupContent is set to null.
                        var popupBox = Application.LoadComponent(new Uri(String.Format("Dispatcher;Component/MessageBoxes/{0}.xaml", page), UriKind.RelativeOrAbsolute)) as BasePopupBox;

                        if (popupBox != null)
                        {
                            // Only a PopupBox takes the showButtons setting; another BasePopupBox
                            // shows its buttons as its XAML defines them.
                            if (popupBox is PopupBox popup)
                                popup.ButtonsVisibility = showButtons ? Visibility.Visible : Visibility.Collapsed;

                            var text = popupBox.FindName("Message") as TextBlock;
                            if (text != null)
                            {
                                text.SetFormattedText(message);
                            }
                        }
                        
                        PopupContent = popupBox;
                    }    
                
                    // The timer is started and the dialog shown, always blurred, even when page
                    // was empty and PopupContent was left as it was.
                    StartMessageBoxTimer(timeout);
                    ShowDialogWindow();
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                }
            }, DispatcherPriority.Normal);
    }

    /// <summary> Показывает информационный MessageBox по UID, если информационное сообщение ещё не показывалось.
    /// Возвращает true, если сообщение показано </summary>
    /// <param name="uid"> Уид сообщения </param>
    static public bool ShowInformationalMessage(int uid)
    {
        // The flag in AllVariables is shared with ShowInformationalChoiseMessage, so whichever
        // message shows first blocks the other until the variable is set back to null.
        var languageContext = ModuleContext.LanguageContext;
        // All three must hold: the uid exists, it has a non-empty translation, and no
        // informational message has been shown yet.
        if (languageContext.HasUid(uid) &&
            !String.IsNullOrEmpty(languageContext.Translate(uid)) &&
            ModuleContext.AllVariables["information_message_already_shown"] == null)
        {
            // The flag is set before the box is queued, so a second call made before the box
            // appears already returns false.
            ModuleContext.AllVariables["information_message_already_shown"] = true;
            // Shown for 60 seconds; the caller gets true once the box has been queued, not after
            // it is seen.
            ShowTextMessageBox(uid, 60);
            return true;
        }
        return false;
    }

    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="uid">Сообщение</param>
    /// <param name="timeout">Таймаут</param>
    static public void ShowTextMessageBox(int uid, int timeout = 30, bool blurBackground = true)
    {
        Run.OnUiThread(null, delegate
        {
            string message = String.Empty;

            // A uid of 0 gives an empty message instead of a translation.
            if (uid != 0)
            {
                message = ModuleContext.LanguageContext.Translate(uid);
            }

            // Buttons are shown and the page is not changed when the box closes; only the blur
            // setting is passed from the caller.
            ShowTextMessageBox(message, timeout, true, false, blurBackground);
        }, DispatcherPriority.Normal);
    }

    /// <summary>
    /// Runs on the UI thread; the box is passed to ShowMessageBox, which closes the open dialog,
    /// and a timeout of zero or less closes the box after 1 second.
    /// </summary>
    static public void ShowMessageBoxBlurWithoutBackground(string text, int timeout, bool showButtons = true, bool isErrorMessage = false, bool returnToDefaultPage = false, bool blurBackground = true)    {
        Run.OnUiThread(null, delegate
            {
                try
                {
                    ShowMessageBox(new MessageBoxBlurWithoutBackground
                    {
                        ReturnToDefaultPage = returnToDefaultPage,
                        IsErrorMessageBox = isErrorMessage,
                        Message = { FormattedText = text },
                        ButtonsVisibility = showButtons ? Visibility.Visible : Visibility.Collapsed
                    }, timeout, blurBackground, closeDialogWindow: true);
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                }
            }, DispatcherPriority.Normal);
    }

    static public void ShowMessageBoxBlurWithoutBackground(int uid, int timeout = 30, bool isErrorMessage = false, bool returnToDefaultPage = false, bool blurBackground = true)
    {
        Run.OnUiThread(null, delegate
        {
            string message = String.Empty;

            // A uid of 0 gives an empty message; this overload always shows the buttons.
            if (uid != 0)
            {
                message = ModuleContext.LanguageContext.Translate(uid);
            }

            ShowMessageBoxBlurWithoutBackground(message, timeout, true, isErrorMessage, returnToDefaultPage, blurBackground);
        }, DispatcherPriority.Normal);
    }

    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="uid">Сообщение</param>
    /// <param name="timeout">Таймаут</param>
    /// <param name="isErrorMessage">Текст ошибки?</param>
    /// <param name="returnToDefaultPage">Вернуться ли на домашнюю страницу</param>
    /// <param name="addToCounter">Count the message (by its uid) in the Errors statistic</param>
    /// <param name="defaultStatus">Return the kiosk to its default (start) page when the box closes, as returnToDefaultPage</param>
    /// <param name="iconType">Error shows the box as an error message</param>
    /// <param name="isAbortBtn">Its button aborts the operation: the kiosk returns to the default page</param>
    static public void ShowInfoMessageBox(int uid, int timeout = 30, bool isErrorMessage = false, bool returnToDefaultPage = false,
                                            Action closeAction = null, bool blurBackground = true, Action okAction = null, Action unloadAction = null,
                                            bool addToCounter = false, bool defaultStatus = false, IconType iconType = IconType.Info, bool isAbortBtn = false,
                                            int? validationResultTimeOut = null, bool backToPreviousPageOnTimeOut = false)
    {
        // Either timeout option switches to a separate path that ignores every other argument
        // here: the error flag, page return, actions and counting. validationResultTimeOut
        // replaces timeout, so 30 with 5 gives 5 seconds, while backToPreviousPageOnTimeOut alone
        // keeps 30.
        if (validationResultTimeOut.HasValue || backToPreviousPageOnTimeOut)
        {
            ShowInfoMessageBoxWithTimeoutAction(uid, validationResultTimeOut ?? timeout,
                backToPreviousPageOnTimeOut ? () => GoToPreviousPage() : (Action)null);
            return;
        }

        // The |= only adds: defaultStatus or isAbortBtn force returnToDefaultPage, an Error icon
        // forces isErrorMessage, and a true passed in is never cleared.
        returnToDefaultPage |= defaultStatus || isAbortBtn;
        isErrorMessage |= iconType == IconType.Error;

        // The error is counted on the calling thread before the box is queued; when
        // StatisticAccounter is null the count is skipped without error.
        if (addToCounter)
        {
            ModuleContext.StatisticAccounter?.Add(Garvifen.BusinessObjects.Statistic.StatisticTypes.Errors, uid);
        }

        Run.OnUiThread(null, delegate
        {
            string message = String.Empty;

            // A uid of 0 gives an empty message.
            if (uid != 0)
            {
                message = ModuleContext.LanguageContext.Translate(uid);
            }

            // Buttons are always shown, and allowShowForPopupForPopup stays false, so this box
            // always goes to the main layer.
            ShowInfoMessageBox(message, timeout, true, isErrorMessage, returnToDefaultPage, closeAction, blurBackground, okAction, unloadAction);
        }, DispatcherPriority.Normal);
    }

    /// <summary>The general validation error message (2608).</summary>
    static public void ShowInfoMessageBox()
    {
        // Every other option takes its default: 30 seconds, an information box, buttons shown.
        ShowInfoMessageBox(2608);
    }

    /// <summary>
    /// The message of a validation result, shown for timeout seconds; timeoutAction runs when the
    /// box times out (not on OK): with backToPreviousPageOnTimeOut the client goes back a page.
    /// </summary>
    private static void ShowInfoMessageBoxWithTimeoutAction(int uid, int timeout, Action timeoutAction)
    {
        Run.OnUiThread(null, delegate
        {
            // timeoutAction is null when only validationResultTimeOut was given; OK, close and
            // unload actions are not set on this box.
            var messageBoxInfo = new MessageBoxInfo
            {
                Message = ModuleContext.LanguageContext.Translate(uid),
                TimeoutAction = timeoutAction
            };
            // Uses ShowMessageBox's defaults besides the close: the window is blurred and
            // MessageBoxTimer is used.
            ShowMessageBox(messageBoxInfo, timeout, closeDialogWindow: true);
        }, DispatcherPriority.Normal);
    }

    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="text">Сообщение</param>
    /// <param name="timeout">Таймаут</param>
    /// <param name="showButtons">Показывать ли кнопки?</param>
    /// <param name="isErrorMessage">Текст ошибки?</param>
    /// <param name="returnToDefaultPage">Вернуться ли на домашнюю страницу</param>
    static public void ShowInfoMessageBox(string text, int timeout = 30, bool showButtons = true, bool isErrorMessage = false, bool returnToDefaultPage = false,
                                            Action closeAction = null, bool blurBackground = true, Action okAction = null, Action unloadAction = null, bool allowShowForPopupForPopup = false,
                                            bool isLarge = false)
    {
        // Runs on the UI thread; the OK, close and unload actions are handed to the box as given.
        Run.OnUiThread(null, delegate
                {
                    try
                    {
                        var messageBoxInfo = new MessageBoxInfo
                                        {
                                            ReturnToDefaultPage = returnToDefaultPage,
                                            IsErrorMessageBox = isErrorMessage,
                                            Message = text,
                                            OkAction = okAction,
                                            CloseAction = closeAction,
                                            UnloadAction = unloadAction,
                                            ButtonsVisibility = showButtons ? Visibility.Visible : Visibility.Collapsed
                                        };
                        if (isLarge)
                        {
                            // The height is doubled, e.g. 300 becomes 600; if the control's Height
                            // is left unset (NaN), doubling keeps it NaN and has no effect.
                            messageBoxInfo.Height *= 2;
                        }

                        // The box goes to the second layer only when asked and popupContent holds
                        // something other than a validation or wait screen; when popupContent is
                        // null, a ValidationScreen or a WaitBox, it goes to the main layer and
                        // closes what is there.
                        if (allowShowForPopupForPopup && popupContent != null && !(popupContent is ValidationScreen) && !(popupContent is WaitBox))
                        {
                            ShowMessageBoxForPopup(messageBoxInfo, timeout, blurBackground);
                        }
                        else
                        {
                            // The main-layer path closes the open dialog before showing this box.
                            ShowMessageBox(messageBoxInfo, timeout, blurBackground, closeDialogWindow: true);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.Message);
                    }
                }, DispatcherPriority.Normal);
    }

    static public void ShowRichInfoMessageBox(string text, int timeout = 30, bool blurBackground = true, Action okAction = null, Action unloadAction = null)
    {
        Run.OnUiThread(null, delegate
        {
            try
            {
                // The rich box takes only the OK and unload actions; it has no options for
                // buttons, error styling or page return.
                ShowMessageBox(new MessageBoxRichInfo { Message = text, OkAction = okAction, UnloadAction = unloadAction }, timeout, blurBackground, closeDialogWindow: true);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }, DispatcherPriority.Normal);
    }

    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="text">Сообщение</param>
    /// <param name="timeout">Таймаут</param>
    /// <param name="showButtons">Показывать ли кнопки?</param>
    /// <param name="isErrorMessage">Текст ошибки?</param>
    /// <param name="returnToDefaultPage">Вернуться ли на домашнюю страницу</param>
    /// <param name="isLarge">A long text: the box is twice its usual height</param>
    /// <param name="alwaysDispatch">The box is queued on the UI thread, so it shows after the work under way there</param>
    public static void ShowInfoMessageBoxWithTryTranslate(string text, int timeout = 30, bool showButtons = true, bool isErrorMessage = false, bool returnToDefaultPage = false
        , Action closeAction = null, bool blurBackground = true, Action okAction = null, Action unloadAction = null, bool allowShowForPopupForPopup = false,
        bool isLarge = false, bool alwaysDispatch = false)
    {
        // The queued call leaves alwaysDispatch at its false default, so it runs the normal path
        // once instead of queuing again; this call returns at once.
        if (alwaysDispatch)
        {
            Run.BeginInvokeOnUiThread(null, () => ShowInfoMessageBoxWithTryTranslate(text, timeout, showButtons, isErrorMessage, returnToDefaultPage, closeAction, blurBackground, okAction, unloadAction, allowShowForPopupForPopup, isLarge));
            return;
        }

        // The text is looked up as a translation key, with the text itself passed as Translate's
        // second argument; every other option is passed through unchanged.
        ShowInfoMessageBox(ModuleContext.LanguageContext.Translate(text, text), timeout, showButtons, isErrorMessage, returnToDefaultPage, closeAction, blurBackground, okAction, unloadAction, allowShowForPopupForPopup, isLarge);
    }

    /// <summary> The same box, named as the generic page calls it. </summary>
    /// <param name="needExitBehavior">Показывать ли кнопки, которыми клиент закрывает окно?</param>
    /// <param name="terminateDialogsAndFromTheBeginning">Вернуться ли на домашнюю страницу</param>
    /// <param name="onTimerAction">Runs when the box ends: on OK, on the close button or on timeout</param>
    public static void ShowInfoMessageBoxWithTryTranslate(string text, int timeout, Action onTimerAction, bool needExitBehavior = true, bool isErrorMessage = false,
        bool terminateDialogsAndFromTheBeginning = false)
    {
        // Names are mapped: needExitBehavior to showButtons, terminateDialogsAndFromTheBeginning
        // to returnToDefaultPage and onTimerAction to okAction; the close and unload actions stay
        // null.
        ShowInfoMessageBoxWithTryTranslate(text, timeout, needExitBehavior, isErrorMessage, terminateDialogsAndFromTheBeginning, okAction: onTimerAction);
    }

    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="uid">Сообщение</param>
    /// <param name="timeout">Таймаут</param>
    /// <param name="isErrorMessage">Текст ошибки?</param>
    /// <param name="returnToDefaultPage">Вернуться ли на домашнюю страницу</param>
    static public void ShowInfoMessageBoxForPopup(int uid, int timeout = 30, bool isErrorMessage = false, bool returnToDefaultPage = false, bool blurBackground = true, Action okAction = null)
    {
        Run.OnUiThread(null, delegate
        {
            string message = String.Empty;

            // A uid of 0 gives an empty message; buttons are always shown.
            if (uid != 0)
            {
                message = ModuleContext.LanguageContext.Translate(uid);
            }

            ShowInfoMessageBoxForPopup(message, timeout, true, isErrorMessage, returnToDefaultPage, blurBackground, okAction);
        }, DispatcherPriority.Normal);
    }

    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="text">Сообщение</param>
    /// <param name="timeout">Таймаут</param>
    /// <param name="showButtons">Показывать ли кнопки?</param>
    /// <param name="isErrorMessage">Текст ошибки?</param>
    /// <param name="returnToDefaultPage">Вернуться ли на домашнюю страницу</param>
    static public void ShowInfoMessageBoxForPopup(string text, int timeout, bool showButtons = true, bool isErrorMessage = false, bool returnToDefaultPage = false,bool blurBackground = true, Action okAction = null, Action unloadAction = null)
    {
        Run.OnUiThread(null, delegate
        {
            try
            {
                // IsPopupForPopup is set here, and ShowMessageBoxForPopup sets it again if the box
                // is a PopupBox; the unload action is passed along too.
                ShowMessageBoxForPopup(new MessageBoxInfo
                {
                    ReturnToDefaultPage = returnToDefaultPage,
                    IsErrorMessageBox = isErrorMessage,
                    Message = text,
                    ButtonsVisibility = showButtons ? Visibility.Visible : Visibility.Collapsed,
                    OkAction = okAction,
                    IsPopupForPopup = true,
                    UnloadAction = unloadAction
                }, timeout, blurBackground);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }, DispatcherPriority.Normal);
    }
    
    
    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="text">Сообщение</param>
    /// <param name="timeout">Таймаут</param>
    /// <param name="showButtons">Показывать ли кнопки?</param>
    /// <param name="isErrorMessage">Текст ошибки?</param>
    /// <param name="returnToDefaultPage">Вернуться ли на домашнюю страницу</param>
    public static void ShowInfoMessageBoxForPopupWithTryTranslate(string text, int timeout, bool showButtons = true, bool isErrorMessage = false, bool returnToDefaultPage = false, bool blurBackground = true, Action okAction = null, Action unloadAction = null)
    {
        // Translated like the main-layer WithTryTranslate form, but always shown on the second
        // layer.
        ShowInfoMessageBoxForPopup(ModuleContext.LanguageContext.Translate(text, text), timeout, showButtons, isErrorMessage, returnToDefaultPage, blurBackground, okAction, unloadAction);
    }

    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="uid">Сообщение</param>
    static public void ShowDialogWindowMessageBox(int uid,
                                                  int timeout = 30,
                                                  bool isErrorMessage = false,
                                                  bool blurBackground = true,
                                                  Action approve = null,
                                                  Action reject = null,
                                                  Action timeoutAction = null,
                                                  bool useGreenYesButton = false)
    {
        Run.OnUiThread(null, delegate
        {
            string message = String.Empty;

            // A uid of 0 gives an empty message.
            if (uid != 0)
            {
                message = ModuleContext.LanguageContext.Translate(uid);
            }

            ShowDialogWindowMessageBox(message, timeout, isErrorMessage, blurBackground, approve, reject, timeoutAction, useGreenYesButton);
        }, DispatcherPriority.Normal);

    }

    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="text">Сообщение</param>
    static public void ShowDialogWindowMessageBox(string text,
                                                  int timeout = 30,
                                                  bool isErrorMessage = false,
                                                  bool blurBackground = true,
                                                  Action approve = null,
                                                  Action reject = null,
                                                  Action timeoutAction = null,
                                                  bool useGreenYesButton = false)
    {
        Run.OnUiThread(null, delegate
        {
            try
            {
                // The box carries the approve, reject and timeout callbacks; which of them runs is
                // decided by the box.
                ShowMessageBox(new MessageBoxDialogWindow
                {
                    Approve = approve,
                    Reject = reject,
                    Timeout = timeoutAction,
                    UseGreenYesButton = useGreenYesButton,
                    IsErrorMessageBox = isErrorMessage,
                    Message = text,
                }, timeout, blurBackground, closeDialogWindow: true);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }, DispatcherPriority.Normal);
    }

    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="text">Сообщение</param>
    static public void ShowMessageBoxExitToWindowsDialogWindow(string text,
                                                               int timeout = 30,
                                                               bool isErrorMessage = false,
                                                               bool blurBackground = true,
                                                               Action approve = null,
                                                               Action approveAdditional = null,
                                                               Action reject = null,
                                                               Action timeoutAction = null,
                                                               bool useGreenYesButton = false,
                                                               string additionalBtnText = null)
    {
        Run.OnUiThread(null, delegate
        {
            try
            {
                // Like the dialog box above, with an additional approve action and its button
                // text.
                ShowMessageBox(new MessageBoxExitToWindowsDialogWindow
                {
                    Approve = approve,
                    ApproveAdditional = approveAdditional,
                    Reject = reject,
                    Timeout = timeoutAction,
                    UseGreenYesButton = useGreenYesButton,
                    IsErrorMessageBox = isErrorMessage,
                    Message = text,
                    AdditionalBtnText = additionalBtnText
                }, timeout, blurBackground, closeDialogWindow: true);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }, DispatcherPriority.Normal);
    }

    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="uid">Сообщение</param>
    static public void ShowPrintEncashmentCheckMessageBox(int uid, string encashmentCheck, int timeout = 30, bool blurBackground = true)
    {
        Run.OnUiThread(null, delegate
        {
            string message = String.Empty;

            // A uid of 0 gives an empty message.
            if (uid != 0)
            {
                message = ModuleContext.LanguageContext.Translate(uid);
            }

            ShowPrintEncashmentCheckMessageBox(message, encashmentCheck, timeout, blurBackground);
        }, DispatcherPriority.Normal);
    }

    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="text">Сообщение</param>
    static public void ShowPrintEncashmentCheckMessageBox(string text, string encashmentCheck, int timeout = 30, bool blurBackground = true)
    {
        Run.OnUiThread(null, delegate
        {
            try
            {
                // The check text goes to the box's constructor, and the message is set as
                // formatted text.
                ShowMessageBox(new MessageBoxPrintEncashmentCheck(encashmentCheck) { Message = { FormattedText = text } }, timeout, blurBackground, closeDialogWindow: true);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }, DispatcherPriority.Normal);
    }

    /// <summary> Показывает MessageBox с текстом и таймаутом 30 секунд, как для uid. </summary>
    static public void ShowTextMessageBox(string text)
    {
        // 30 seconds with buttons shown, the same defaults the uid overload uses.
        ShowTextMessageBox(text, 30);
    }

    static public void ShowTextMessageBox(TextWindowType type)
    {
        // The Error type shows a fixed Ukrainian error text; any other type shows an empty box for
        // 30 seconds.
        ShowTextMessageBox(type == TextWindowType.Error ? "Сталася помилка. Спробуйте, будь ласка, пізніше." : string.Empty);
    }

    static public void ShowTextMessageBox(TextMessageBoxType type)
    {
        // RequiredCash is formatted with N2 in the current culture, two decimals with group
        // separators: 1500 gives "1,500.00" under en-US. Any other type shows an empty box.
        ShowTextMessageBox(type == TextMessageBoxType.CashMaxValue
            ? $"Внесіть, будь ласка, усю суму: {ModuleContext.ClientServiceManager.RequiredCash:N2} грн."
            : string.Empty);
    }

    /// <summary> По-умолчанию показывает MessageBox с таймаутом в секунды. </summary>
    /// <param name="text">Сообщение</param>
    /// <param name="timeout">Таймаут</param>
    /// <param name="showButtons">Показывать ли кнопки?</param>
    /// <param name="returnToDefaultPage">Вернуться ли на домашнюю страницу</param>
    /// <param name="withTimeOut">False: no timer closes the box, it stays until it is closed</param>
    /// <param name="centralized">The box stands in the middle of the screen</param>
    static public void ShowTextMessageBox(string text, int timeout, bool showButtons = true, bool returnToDefaultPage = false, bool blurBackground = true, bool withTimeOut = true, bool centralized = false)
    {
        Run.OnUiThread(null, delegate
        {
            try
            {
                // centralized sets both alignments to Center, otherwise both Stretch; withTimeOut
                // false becomes needStartTimer false, which stops MessageBoxTimer so the box stays
                // open.
                ShowMessageBox(new MessageBoxText
                {
                    Message = text,
                    ButtonsVisibility = showButtons ? Visibility.Visible : Visibility.Collapsed,
                    HorizontalAlignment = centralized ? HorizontalAlignment.Center : HorizontalAlignment.Stretch,
                    VerticalAlignment = centralized ? VerticalAlignment.Center : VerticalAlignment.Stretch,
                    ReturnToDefaultPage = returnToDefaultPage
                }, timeout, blurBackground, closeDialogWindow: true, needStartTimer: withTimeOut);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }, DispatcherPriority.Normal);
    }

    static public void ShowNoCallIsReceivedPopup(int timeout = 30, bool blurBackground = true, Action okAction = null)
    {
        Run.OnUiThread(null, delegate
        {
            try
            {
                // The OK action is handed to the popup; closing and timing follow ShowMessageBox.
                ShowMessageBox(new NoCallIsReceivedPopup { OkAction = okAction }, timeout, blurBackground, closeDialogWindow: true);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }, DispatcherPriority.Normal);
    }

    /// <summary>
    /// Not queued through Run.OnUiThread, so it runs on the calling thread; header and message are
    /// each looked up as keys with themselves as the second argument.
    /// </summary>
    static public void ShowІncorrectСodePopup(string headerText, string text, int timeout = 30, bool blurBackground = true)
    {
        ShowMessageBox(new ІncorrectСodePopup
        {
            Header = ModuleContext.LanguageContext.Translate(headerText, headerText),
            Message = ModuleContext.LanguageContext.Translate(text, text)
        }, timeout, blurBackground, closeDialogWindow: true);
    }
    
    static public void ShowStillWaitingForCallPopup(int timeout = 30, bool blurBackground = true, int? overrideHederUid = null, string defaultOverrideHederText = null)
    {
        // The timeout goes both to the popup's constructor and to ShowMessageBox's timer.
        ShowMessageBox(new StillWaitingForCallPopup(timeout, overrideHederUid, defaultOverrideHederText), timeout, blurBackground, closeDialogWindow: true);
    }

    /// <summary>
    /// The popup with its header text given by uid (textId) and the text used when it has no
    /// translation.
    /// </summary>
    static public void ShowStillWaitingForCallPopup(int timeout, bool blurBackground, int textId, string defaultText)
    {
        // Passes the uid and its text by name into the optional parameters of the overload above.
        ShowStillWaitingForCallPopup(timeout, blurBackground, overrideHederUid: textId, defaultOverrideHederText: defaultText);
    }

    /// <summary>
    /// A 15-second default, shorter than most boxes here.
    /// </summary>
    static public void ShowWelvitoResendLimitPopup(int timeout = 15, bool blurBackground = true)
    {
        ShowMessageBox(new WelvitoResendLimitPopup(), timeout, blurBackground, closeDialogWindow: true);
    }
    static public void ShowWelvitoRecallLimitPopup(int timeout = 15, bool blurBackground = true)
    {
        ShowMessageBox(new WelvitoRecallLimitPopup(), timeout, blurBackground, closeDialogWindow: true);
    }

  /// <summary>
  /// With useAreYouHereTimer true, StartTimer counts the timeout instead of MessageBoxTimer.
  /// </summary>
  static public void ShowTelegramPopUpQr(int timeout = 70, bool blurBackground = true, bool useAreYouHereTimer = false)
    {
        ShowMessageBox(new TelegramPopUpQr(), timeout, blurBackground, useAreYouHereTimer, closeDialogWindow: true);
    }

    /// <param name="clearCurrentPage">Reload the current page first, so what was filled in for the refused sum is not kept</param>
    /// <param name="canBeVerified">The limit is one a verified client could pass (logged)</param>
    static public void ShowMessageBoxLimitExceededMessageBox(decimal? paySum = null, int timeout = 10, bool returnToDefault = false, bool blurBackground = true,
        bool clearCurrentPage = false, bool canBeVerified = false)
    {
        Run.OnUiThread(null, delegate
        {
            // A null paySum prints as an empty value in the log line.
            Logger.Info($"Перевищено ліміт суми {paySum}, верифікація {(canBeVerified ? "можлива" : "неможлива")}.");
            // The page is reloaded before the box is shown, so the box then stands over the fresh
            // page.
            if (clearCurrentPage)
            {
                LoadPage(CurrentPage, reloadPage: true);
            }
            // paySum goes to the box's constructor; returnToDefault is set on the box.
            ShowMessageBox(new MessageBoxLimitExceeded(paySum) {ReturnToDefaultPage = returnToDefault}, timeout, blurBackground, closeDialogWindow: true);
        }, DispatcherPriority.Normal);
    }

    /// <summary> Показывает сообщение с выбором по UID, если информационное сообщение ещё не показывалось.
    /// Отмена возвращает из услуги </summary>
    public static void ShowInformationalChoiseMessage(int uid)
    {
        var languageContext = ModuleContext.LanguageContext;
        // The same shared flag and the same three conditions as ShowInformationalMessage, but
        // nothing is returned.
        if (languageContext.HasUid(uid) &&
            !String.IsNullOrEmpty(languageContext.Translate(uid)) &&
            ModuleContext.AllVariables["information_message_already_shown"] == null)
        {
            ModuleContext.AllVariables["information_message_already_shown"] = true;
            // Shown with ShowMessageBox's defaults, blurred and closing after 60 seconds;
            // cancelling runs ReturnFromService.
            ShowMessageBox(new MbChoiseInfo { CancelAction = ReturnFromService, MessageUid = uid });
        }
    }
    #endregion

    #region Інкасація

    public static void ShowBillsMoveInProgressPopUp(int timeout)
    {
        // The caller's timeout closes the box, while the other encashment boxes below use the
        // 60-second default.
        Run.OnUiThread(null, () => ShowMessageBox(new MessageBoxes.Encash.BillsMoveInProgress(), timeout));
    }

    public static void ShowCloseCasseteInProgressPopUp(int timeout)
    {
        Run.OnUiThread(null, () => ShowMessageBox(new MessageBoxes.Encash.CloseCasseteInProgress(), timeout));
    }

    public static void ShowSuccessfulEncashmentPopUp(int banknoteMoveIntervalMinutes)
    {
        // The interval in minutes is handed to the box; it closes after the 60-second default.
        Run.OnUiThread(null, () => ShowMessageBox(new MessageBoxes.Encash.SuccessfulEncashment { BanknoteMoveIntervalMinutes = banknoteMoveIntervalMinutes }));
    }

    public static void ShowCloseCassetteNetworkErrorPopUp(string message, int banknoteMoveIntervalMinutes)
    {
        // The message and interval are handed to the box; it closes after the 60-second default.
        Run.OnUiThread(null, () => ShowMessageBox(new MessageBoxes.Encash.CloseCassetteNetworkError { Message = message, BanknoteMoveIntervalMinutes = banknoteMoveIntervalMinutes }));
    }

    public static void ShowCloseCassetteErrorPopUp(string message, string details, int banknoteMoveIntervalMinutes)
    {
        // The warning is logged on the calling thread before the box is queued.
        Logger.Warn($"Помилка інкасації: {message} {details}");
        Run.OnUiThread(null, () => ShowMessageBox(new MessageBoxes.Encash.CloseCassetteError { Message = message, Details = details, BanknoteMoveIntervalMinutes = banknoteMoveIntervalMinutes }));
    }

    /// <summary>A banknote stuck while it was moved to the stacker: shown with the cassette error dialog.</summary>
    public static void ShowBillJammedPopUp(string message, string details, int banknoteMoveIntervalMinutes)
    {
        // Takes the same path, so the warning is logged and the cassette error box is shown.
        ShowCloseCassetteErrorPopUp(message, details, banknoteMoveIntervalMinutes);
    }

    #endregion
}
