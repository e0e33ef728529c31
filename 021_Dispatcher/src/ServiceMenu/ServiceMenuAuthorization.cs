/*
 * Serves as the terminal's service-menu login page. It takes a login and password from an
 * on-screen keyboard, or a service card from the card reader, and opens the service menu when they
 * check out. Keyboard handlers append to the private _login and _password buffers, and the text
 * boxes only mirror them: the password box shows a dot for each character. The routed-event
 * Authenticate handler picks a route by whether service users exist. With users it logs in through
 * IAuthorizer.Login, using either a pending card or a login/MD5-password lookup; with none it
 * compares the password to a kiosk property or a fixed default. Every route ends in
 * AuthenticateSuccess, which fills ServiceMenuContext and loads the menu, or in AuthenticateError.
 * On load the page also fills status fields and lets a terminal with no certificate and no users
 * straight in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AuthorizeLocker;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Dispatcher.ServiceMenu.Components;
using Interfaces;
using Interfaces.Authorizer;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Event;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using log4net;
using Garvifen.BusinessObjects.User;
using Garvifen.Dispatcher.Infrastructure.Providers;
using Garvifen.Terminal.Modules;
using Utilities;
using Utilities.ExtensionHelpers;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;

namespace Dispatcher.ServiceMenu
{
    public partial class ServiceMenuAuthorization : Dispatcher.Controls.ServiceMenuPage
    {
        /// <summary>
        /// Highlights the text box that currently receives on-screen key presses; the ActiveTextBox
        /// setter swaps it with the default brush.
        /// </summary>
        private readonly Brush _highlightBrush = new SolidColorBrush(Colors.LightSteelBlue);
        private readonly Brush _defaultBrush = new SolidColorBrush(Colors.White);

        public ServiceMenuAuthorization()
        {
            InitializeComponent();
            // Only the default background is made translucent, so the highlighted box stands out
            // fully opaque against the others.
            _defaultBrush.Opacity = 0.6;
        }

        /// <summary>
        /// Decides where typed characters go: GridKeyboardClick, ButtonEraseClick and
        /// ButtonTabClick all branch on whether this is BoxLogin or BoxPassword. The setter first
        /// restores the old box's background, then highlights the new one.
        /// </summary>
        private TextBox ActiveTextBox
        {
            get
            {
                return _activeTextBox;
            }

            set
            {
                if (_activeTextBox != null)
                {
                    _activeTextBox.Background = _defaultBrush;
                }

                _activeTextBox = value;
                _activeTextBox.Background = _highlightBrush;
            }
        }

        private TextBox _activeTextBox;
        /// <summary>
        /// These buffers hold the real typed text. BoxPassword.Text holds only mask dots, or the
        /// plain text while the show button is held, so authentication always reads _password,
        /// never the box.
        /// </summary>
        private string _login = string.Empty;
        private string _password = string.Empty;
        private ServiceCardSyncService _syncService;
        /// <summary>
        /// Set while a background server lookup or key refresh is running, so a second card
        /// insertion cannot start another one. It is cleared on the UI thread just before
        /// HandleCard is re-entered.
        /// </summary>
        private bool _lookupInProgress;

        /// <summary>
        /// Resolved from DependencyManager on first use and cached; the other lazy members below
        /// follow the same pattern.
        /// </summary>
        private ServiceCardSyncService SyncService =>
            _syncService ?? (_syncService = DependencyManager.Resolve<ServiceCardSyncService>());

        public IAuthorizer Authorizer
        {
            get { return _authorizer ?? (_authorizer = DependencyManager.Resolve<IAuthorizer>()); }
        }

        private IAuthorizer _authorizer;
        private ServiceCardLoginService _cardService;
        /// <summary>
        /// A recognized card that is waiting for its PIN. While it is non-null, the Authenticate
        /// handler logs in with the card and the typed PIN instead of the login and password.
        /// ClearPendingCard resets it.
        /// </summary>
        private ServiceCardCheck _pendingCard;

        private ServiceCardLoginService CardService =>
            _cardService ?? (_cardService = DependencyManager.Resolve<ServiceCardLoginService>());

        public ISoftVersionProvider SoftVersionProvider =>
            _softVersionProvider ?? (_softVersionProvider = DependencyManager.Resolve<ISoftVersionProvider>());

        private ISoftVersionProvider _softVersionProvider;

        /// <summary>
        /// Builds multi-line warning text. The first line is always the server message joined with
        /// the payment receiver error, and it is appended even when both are empty, which leaves a
        /// blank line.
        /// </summary>
        public string WarningText
        {
            get
            {
                var warningText = new StringBuilder();

                var msg = ModuleContext.RemoteController.ServerMessage +
                          ModuleContext.PaymentsReceiver.PaymentReceiverError;
                warningText.AppendLine(msg);

                var freeSpaceWatcher = DependencyManager.Resolve<IFreeSpaceWatcher>();
                if (freeSpaceWatcher != null && freeSpaceWatcher.HasError)
                {
                    // Free-space values are divided by 1024 to give the KB shown in the text; for
                    // example, 5,242,880 free bytes against a 10,485,760 minimum reads "5120" and
                    // "10240".
                    warningText.AppendLine(string.Format(
                        "Недостатньо місця на диску, доступно: {0} КБ, мінімум: {1} КБ",
                        freeSpaceWatcher.LastFreeSpace / 1024L,
                        freeSpaceWatcher.MinimumLimit / 1024L));
                }

                // The configured framework string must equal this text exactly; any value that
                // differs in any character adds the install warning.
                var minimumDotNetFramework = "." + "NET Framework 4";
                if (DBContext.SettingsConfigManager.GetConfigValue(KioskConfigParameters.DotNetFWVersion) !=
                    minimumDotNetFramework)
                {
                    warningText.AppendLine("Необходимо установить " + minimumDotNetFramework);
                }

                // Added whenever the printer settings do not allow working without a printer.
                if (!ModuleContext.Settings.PrintersSettings.WorkWithoutPrinter)
                    warningText.AppendLine("Робота без принтера заборонена");

                return warningText.ToString();
            }
        }

        /// <summary>
        /// Returns an empty string while the authorizer is unlocked. Before the lockout it warns
        /// about the remaining attempts; once locked it shows the BlockedTo time as two-digit hour
        /// and minute, for example 9:05 becomes "09:05".
        /// </summary>
        public string BlockedText
        {
            get
            {
                if(Authorizer.IsUnlocked)
                {
                    return "";
                }

                if (!_authorizer.IsLoginLocked())
                {
                    return "Вказані невірні дані. Після 3 невдалих спроб термінал буде заблоковано.";
                }

                return string.Format("Вказані невірні дані. Спробуйте ще раз в {0:00}:{1:00}",
                    _authorizer.BlockedTo.Hour, _authorizer.BlockedTo.Minute);

            }
        }

        protected override void OnPageLoaded()
        {
            // Captions are set before the login box is highlighted, so the first key press already
            // produces the right character.
            InitButtonText();
            ActiveTextBox = BoxLogin;

            SoftwareVersion.Text = SoftwareVersionHelper.GetCurrentSoftwareVersion();

            // The watchdog version is fetched off the UI thread, and the result is applied through
            // InvokeOnUiThread because WPF controls may only be touched on the UI thread. A null
            // version shows as unknown, and a version that is not current is coloured red.
            Run.OnBackgroundThread(() =>
            {
                var version = SoftVersionProvider.GetWatchdogVersionToShow(out var isActual);
                Run.InvokeOnUiThread(null, () =>
                {
                    WatchdogSoftwareVersion.Text = version ?? "Невідомо";
                    if (!isActual)
                    {
                        WatchdogSoftwareVersion.Foreground = Brushes.IndianRed;
                    }
                });
            });


            // Терминал ID
            int terminalID = Certificates.GetTerminalID(null);
            // A terminal ID of zero or less counts as missing: the field keeps its default text
            // and only turns maroon.
            if (terminalID > 0)
                TerminalID.Text = terminalID.ToString(CultureInfo.InvariantCulture);
            else
                TerminalID.Foreground = Brushes.Maroon;

            // Address
            try
            {
                // A failure to read the address is only logged, so the rest of the status block
                // still loads.
                var terminalAddress = DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.KioskAddress);
                if (!string.IsNullOrEmpty(terminalAddress))
                    TerminalAddress.Text = terminalAddress;
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
            }

            // Состояние валидатора
            var v = ModuleContext.CashValidator;
            // ValidatorState.None counts as an error along with jam, cheat and hard failures. A
            // missing or closed validator shows "unknown" in red.
            if (v != null && v.IsOpen)
            {
                var validatorErrorStates = new[]
                {
                    ValidatorState.None, ValidatorState.Jam, ValidatorState.Cheated, ValidatorState.FatalError,
                    ValidatorState.HardError
                };
                if (validatorErrorStates.Contains(v.CurrentState))
                {
                    Validator.Text = "Помилка";
                    Validator.Foreground = Brushes.IndianRed;
                }
                else
                {
                    Validator.Text = "ОК";
                    Validator.Foreground = Brushes.Green;
                }
            }
            else
            {
                Validator.Text = "Невідомо";
                Validator.Foreground = Brushes.IndianRed;
            }

            // Состояние принтера
            var p = ModuleContext.PaymentsReceiver.DefaultPrinter;
            // Any printer state other than Ready shows the printer's own state description in red.
            if (p != null && p.IsOpen)
            {
                if (p.PrinterState != PrinterState.Ready)
                {
                    Printer.Text = p.PrinterStateDesc;
                    Printer.Foreground = Brushes.IndianRed;
                }
                else
                {
                    Printer.Text = "ОК";
                    Printer.Foreground = Brushes.Green;
                }
            }
            else
            {
                Printer.Text = "Невідомо";
                Printer.Foreground = Brushes.IndianRed;
            }

            // With no terminal certificate and no service users, the page authenticates at once
            // without input. AuthenticateNewTerminal re-checks these conditions and also requires
            // that no kiosk number is set; otherwise it fails and the error marker appears.
            var hasUsers = DBContext.UserManager.ServiceUsersCount > 0;

            // В первый раз я вхожу на терминал без авторизации
            if (Certificates.GetTerminalCertificate() == null && !hasUsers)
            {
                Authenticate(AuthenticateNewTerminal);
            }

            // The base page load still runs after the first-run authentication, even if that
            // already called LoadPage.
            base.OnPageLoaded();
        }

        /// <summary>
        /// Расстановка текста кнопок, в зависимости от регистра
        /// </summary>
        private void InitButtonText()
        {
            // The upper layer appears when exactly one of CapsLock or either Shift is checked. For
            // example, Caps on with no Shift gives upper case, and Caps on with Left Shift gives
            // lower case. Because the checks compare against true and false, a null IsChecked on
            // CapsLock always falls to the lower layer.
            if ((buttonCapsLock.IsChecked == true &&
                 buttonLeftShift.IsChecked == false &&
                 buttonRightShift.IsChecked == false) ||
                (buttonCapsLock.IsChecked == false &&
                 (buttonLeftShift.IsChecked == true || buttonRightShift.IsChecked == true)))
            {
                buttonTilde.Content = "~";
                button1.Content = "!";
                button2.Content = "@";
                button3.Content = "#";
                button4.Content = "$";
                button5.Content = "%";
                button6.Content = "^";
                button7.Content = "&";
                button8.Content = "*";
                button9.Content = "(";
                button0.Content = ")";
                ButtonMinus.Content = "_";
                buttonPlus.Content = "+";

                buttonQ.Content = "Q";
                buttonW.Content = "W";
                buttonE.Content = "E";
                buttonR.Content = "R";
                buttonT.Content = "T";
                buttonY.Content = "Y";
                buttonU.Content = "U";
                buttonI.Content = "I";
                buttonO.Content = "O";
                buttonP.Content = "P";
                buttonLeftBracket.Content = "{";
                buttonRightBracket.Content = "}";

                buttonA.Content = "A";
                buttonS.Content = "S";
                buttonD.Content = "D";
                buttonF.Content = "F";
                buttonG.Content = "G";
                buttonH.Content = "H";
                buttonJ.Content = "J";
                buttonK.Content = "K";
                buttonL.Content = "L";
                buttonSemicolumn.Content = ":";
                buttonQuotation.Content = "\"";
                buttonSlash.Content = "|";

                buttonZ.Content = "Z";
                buttonX.Content = "X";
                buttonC.Content = "C";
                buttonV.Content = "V";
                buttonB.Content = "B";
                buttonN.Content = "N";
                buttonM.Content = "M";
                buttonComma.Content = "<";
                buttonDot.Content = ">";
                buttonReverseSlash.Content = "?";
            }
            else
            {
                // Button captions are exactly the characters GridKeyboardClick appends, so this
                // layer decides what gets typed, not just what is shown.
                buttonTilde.Content = "`";
                button1.Content = "1";
                button2.Content = "2";
                button3.Content = "3";
                button4.Content = "4";
                button5.Content = "5";
                button6.Content = "6";
                button7.Content = "7";
                button8.Content = "8";
                button9.Content = "9";
                button0.Content = "0";
                ButtonMinus.Content = "-";
                buttonPlus.Content = "=";

                buttonQ.Content = "q";
                buttonW.Content = "w";
                buttonE.Content = "e";
                buttonR.Content = "r";
                buttonT.Content = "t";
                buttonY.Content = "y";
                buttonU.Content = "u";
                buttonI.Content = "i";
                buttonO.Content = "o";
                buttonP.Content = "p";
                buttonLeftBracket.Content = "[";
                buttonRightBracket.Content = "]";

                buttonA.Content = "a";
                buttonS.Content = "s";
                buttonD.Content = "d";
                buttonF.Content = "f";
                buttonG.Content = "g";
                buttonH.Content = "h";
                buttonJ.Content = "j";
                buttonK.Content = "k";
                buttonL.Content = "l";
                buttonSemicolumn.Content = ";";
                buttonQuotation.Content = "'";
                buttonSlash.Content = "\\";

                buttonZ.Content = "z";
                buttonX.Content = "x";
                buttonC.Content = "c";
                buttonV.Content = "v";
                buttonB.Content = "b";
                buttonN.Content = "n";
                buttonM.Content = "m";
                buttonComma.Content = ",";
                buttonDot.Content = ".";
                buttonReverseSlash.Content = "/";
            }
        }

        private void MakeActive(object sender, MouseButtonEventArgs e)
        {
            // Clicking the login box drops any recognized card, so the next Enter uses the login
            // and password route instead of the card.
            if (Equals(sender, BoxLogin))
            {
                ClearPendingCard();
            }
            ActiveTextBox = sender as TextBox;
        }

        private void ClearPendingCard()
        {
            // Clears both the card waiting for a PIN and the hint that describes it.
            _pendingCard = null;
            CardHint.Text = string.Empty;
        }

        protected override void CardReaderOnCardInserted(object sender, CommandResult<CardData> e)
        {
            // Failed or empty reads are ignored silently. A good read is passed to the UI thread
            // because HandleCard updates controls.
            if (e == null || e.Result != OperationResult.Success || e.Value == null)
            {
                return;
            }

            var card = e.Value;
            Run.InvokeOnUiThread(null, () => HandleCard(card));
        }

        /// <summary>
        /// Checks a card and reacts to the result. lookedUp limits server work to one attempt:
        /// after FindOnServer or RefreshPepper the method runs again with lookedUp true and then
        /// shows a final hint. For example, an unknown card gives NotFound, a lookup starts, and if
        /// the second check is still NotFound the "not found, use login" hint appears.
        /// </summary>
        private void HandleCard(CardData card, bool lookedUp = false)
        {
            try
            {
                // Card login needs service users and an unlocked authorizer; otherwise the card is
                // ignored with no hint.
                if (DBContext.UserManager.ServiceUsersCount == 0 || _authorizer.IsLoginLocked())
                {
                    return;
                }

                var check = CardService.Check(card);
                switch (check.Result)
                {
                    case ServiceCardCheckResult.Recognized:
                        _pendingCard = check;
                        // With a PIN required, the password buffer is emptied and focus moves to
                        // the password box. The typed PIN then goes through the Enter route via
                        // _pendingCard.
                        if (CardService.RequirePin)
                        {
                            _password = string.Empty;
                            BoxPassword.Text = string.Empty;
                            ActiveTextBox = BoxPassword;
                            CardHint.Text = "Картку розпізнано. Введіть пінкод і натисніть Enter";
                        }
                        else
                        {
                            CardHint.Text = "Картку розпізнано. Завантаження...";
                            // The login is queued at Background priority, below rendering, so the
                            // "loading" hint is drawn before the possibly slow login runs.
                            Application.Current.Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() => Authenticate(_authorizer.Login(
                                    () => AuthenticateCard(check, null), CardLoginLabel(check)))));
                        }

                        break;

                    case ServiceCardCheckResult.NotFound:
                    case ServiceCardCheckResult.NotActive:
                        ClearPendingCard();
                        // A server lookup runs only on the first pass, when no other lookup is
                        // running and the check produced a card hash.
                        if (!lookedUp && !_lookupInProgress && check.CardHash != null)
                        {
                            _lookupInProgress = true;
                            CardHint.Text = "Пошук картки на сервері...";
                            Run.OnBackgroundThread(() =>
                            {
                                SyncService.FindOnServer(check.CardHash);
                                Run.InvokeOnUiThread(null, () =>
                                {
                                    _lookupInProgress = false;
                                    HandleCard(card, true);
                                });
                            });
                        }
                        else
                        {
                            CardHint.Text = check.Result == ServiceCardCheckResult.NotActive
                                ? "Картку не підтверджено або відкликано"
                                : "Картку не знайдено. Увійдіть за логіном і паролем";
                        }

                        break;

                    case ServiceCardCheckResult.Revoked:
                        ClearPendingCard();
                        CardHint.Text = "Картку не підтверджено або відкликано";
                        break;

                    case ServiceCardCheckResult.MobilePayWallet:
                        ClearPendingCard();
                        CardHint.Text = "Токенізовані картки (гаманці) не підтримуються";
                        break;

                    // Nothing changes for NotInserted: any pending card and the current hint stay
                    // as they are.
                    case ServiceCardCheckResult.NotInserted:
                        break;

                    default:
                        ClearPendingCard();
                        // NotReady triggers a single key refresh from the server and a retry. Any
                        // other result not listed above, and NotReady after the retry, shows that
                        // card login is unavailable.
                        if (check.Result == ServiceCardCheckResult.NotReady && !lookedUp && !_lookupInProgress)
                        {
                            _lookupInProgress = true;
                            CardHint.Text = "Отримання ключа з сервера...";
                            Run.OnBackgroundThread(() =>
                            {
                                SyncService.RefreshPepper();
                                Run.InvokeOnUiThread(null, () =>
                                {
                                    _lookupInProgress = false;
                                    HandleCard(card, true);
                                });
                            });
                        }
                        else
                        {
                            CardHint.Text = "Вхід по картці недоступний";
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                // On any exception the pending card is dropped, so Enter cannot reuse a
                // half-processed card.
                Logger.Error(exception.Message, exception);
                ClearPendingCard();
            }
        }

        /// <summary>
        /// The login label shown to the authorizer uses the card hash fingerprint.
        /// </summary>
        private static string CardLoginLabel(ServiceCardCheck check)
        {
            return "Card: " + ServiceCardCrypto.Fingerprint(check.CardHash);
        }

        /// <summary>
        /// Verifies the PIN only when CardService.RequirePin is set, so pin may be null on the
        /// no-PIN path. It then loads the engineer bound to the card's UserId. Since SignIn always
        /// returns true, false here means a wrong PIN or no user for the card.
        /// </summary>
        private bool AuthenticateCard(ServiceCardCheck check, string pin)
        {
            var hasPin = CardService.RequirePin;
            if (hasPin && !CardService.VerifyPin(check.Card, pin))
            {
                Logger.Warn("Невірний пінкод картки " + ServiceCardCrypto.Fingerprint(check.CardHash));
                return false;
            }

            var user = DependencyManager.Resolve<IDBServiceCardManager>().GetServiceCardUser(check.Card.UserId);
            if (user == null)
            {
                Logger.Warn("Для картки " + ServiceCardCrypto.Fingerprint(check.CardHash) +
                            " не знайдено сервісного інженера");
                return false;
            }

            return SignIn(user, ServiceCardLoginService.BuildEventDetails(check, hasPin));
        }

        private void ButtonTabClick(object sender, RoutedEventArgs e)
        {
            // Tab only toggles between the two boxes; any other active box stays as it is.
            if (Equals(ActiveTextBox, BoxLogin))
            {
                ActiveTextBox = BoxPassword;
            }
            else if (Equals(ActiveTextBox, BoxPassword))
            {
                ActiveTextBox = BoxLogin;
            }

            InvalidPassword.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Removes the last character from the active buffer; an empty buffer is left alone. The
        /// password box is rewritten as dots of the new length, so a revealed password becomes
        /// masked again.
        /// </summary>
        private void ButtonEraseClick(object sender, RoutedEventArgs e)
        {
            if (Equals(ActiveTextBox, BoxLogin))
            {
                if (!string.IsNullOrEmpty(_login))
                {
                    _login = _login.Remove(_login.Length - 1);
                    BoxLogin.Text = _login;
                }
            }
            else if (Equals(ActiveTextBox, BoxPassword))
            {
                if (!string.IsNullOrEmpty(_password))
                {
                    _password = _password.Remove(_password.Length - 1);
                    BoxPassword.Text = new string('●', _password.Length);
                }
            }

            InvalidPassword.Visibility = Visibility.Hidden;
        }

        private void ButtonShiftChecked(object sender, RoutedEventArgs e)
        {
            InitButtonText();
            InvalidPassword.Visibility = Visibility.Hidden;
        }

        private void ButtonExitClick(object sender, RoutedEventArgs e)
        {
            // Clears the service context before returning to the start page. AuthenticateError
            // also uses this to leave the page once login is locked.
            ServiceMenuContext.Instance.Clear();
            UIDispatcher.LoadPage("UIStart");
        }

        /// <summary>
        /// Enter handler. With service users it stops silently while locked, then logs in through
        /// the authorizer with the pending card or the login and password. The card and PIN are
        /// copied to locals before the lambda captures them. Exceptions count as a failed attempt.
        /// </summary>
        private void Authenticate(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DBContext.UserManager.ServiceUsersCount > 0)
                {
                    if (_authorizer.IsLoginLocked()) return;

                    var card = _pendingCard;
                    if (card != null)
                    {
                        var pin = _password;
                        Authenticate(_authorizer.Login(() => AuthenticateCard(card, pin), CardLoginLabel(card)));
                    }
                    else
                    {
                        Authenticate(_authorizer.Login(AuthenticateUser, _login));
                    }
                }
                else
                {
                    // With no service users, a non-empty ServiceMenuPageName kiosk property acts
                    // as the password; otherwise the fixed default password applies.
                    var servicePage = DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.ServiceMenuPageName);
                    if (!string.IsNullOrEmpty(servicePage))
                    {
                        Authenticate(AuthenticateServiceDefault);
                    }
                    else
                    {
                        Authenticate(AuthenticateDefault);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
                AuthenticateError();
            }
        }

        private bool AuthenticateUser()
        {
            // Looks the user up by login and the uppercase hex MD5 of the typed password. A
            // missing user fails without touching the service context.
            var user = DBContext.UserManager.GetUser(_login, GetPasswordMd5Hash(_password));
            return user != null && SignIn(user, "; вход: пароль");
        }

        /// <summary>
        /// Records the engineer in ServiceMenuContext and the event log, then returns true in every
        /// case. IsOnlySurvey is reset to null so AuthenticateSuccess works it out again for this
        /// user. The encashment e-mail flag defaults to true when the user has none. The role name
        /// is logged only when UserRoleId parses as a UserRole.
        /// </summary>
        private bool SignIn(User user, string eventDetails)
        {
            UserRole roleName;
            Logger.InfoFormat("Авторизация сервисного меню пройдена. Пользователь: {0} ({1}) {2}",
                user.UserLogin, user.UserName,
                user.UserRoleId.HasValue
                    ? string.Format("роль: {0} {1}", user.UserRoleId,
                        EnumHelper.TryParseEnum(user.UserRoleId.ToString(), out roleName)
                            ? string.Format("({0})", roleName)
                            : string.Empty)
                    : string.Empty);
            ServiceMenuContext.Instance.IsSystemUser = true;
            ServiceMenuContext.Instance.UserID = user.UserID;
            ServiceMenuContext.Instance.UserLogin = user.UserLogin;
            ServiceMenuContext.Instance.UserName = user.UserName;
            ServiceMenuContext.Instance.UserEmail = user.UserMail;
            ServiceMenuContext.Instance.UserGroupProfileId = user.UserGroupProfileId;
            ServiceMenuContext.Instance.IsOnlySurvey = null;
            ServiceMenuContext.Instance.NeedToSendEncashmentCheckToEmail =
                user.NeedToSendEncashmentCheckToEmail ?? true;
            ServiceMenuContext.Instance.UserRoleId = user.UserRoleId;
            DBContext.EventManager.AddToEventLog(EventSource.Dispatcher, EventCode.UserAction,
                string.Format("Пользователь: {0} ({1}){2}", user.UserLogin, user.UserName, eventDetails));

            return true;
        }

        private bool AuthenticateServiceDefault()
        {
            var servicePage = DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.ServiceMenuPageName);

            // The typed password must equal the kiosk property exactly. This path marks the
            // session as not belonging to a system user.
            if (servicePage == _password)
            {
                Logger.Info("Авторизация сервисного меню пройдена. Пользователь не указан");

                ServiceMenuContext.Instance.IsSystemUser = false;

                DBContext.EventManager.AddToEventLog(EventSource.Dispatcher, EventCode.UserAction,
                    "Пользователь не указан");
                return true;
            }

            return false;
        }

        private bool AuthenticateDefault()
        {
            // Compares against a fixed literal and marks the session as not belonging to a system
            // user.
            if (_password == "00000000")
            {
                Logger.Info("Авторизация сервисного меню пройдена. Вход с паролем по умолчанию");

                ServiceMenuContext.Instance.IsSystemUser = false;

                DBContext.EventManager.AddToEventLog(EventSource.Dispatcher, EventCode.UserAction,
                    "Вход с паролем по умолчанию");
                return true;
            }

            Logger.Info("Пароль неверен. Авторизация не пройдена");
            return false;
        }

        private bool AuthenticateNewTerminal()
        {
            var hasUsers = DBContext.UserManager.ServiceUsersCount > 0;
            var hasCertificate = Certificates.GetTerminalCertificate() != null;
            var hasVerificationNumber =
                !string.IsNullOrEmpty(DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.KioskNumber));

            // Passes only when all three are absent: no users, no certificate and no kiosk number.
            if (!hasUsers && !hasCertificate && !hasVerificationNumber)
            {
                Logger.Info("Авторизация сервисного меню пройдена. Сертификат и пользователи в терминале не заданы");

                ServiceMenuContext.Instance.IsSystemUser = false;

                DBContext.EventManager.AddToEventLog(EventSource.Dispatcher, EventCode.UserAction,
                    "Сертификат и пользователи в терминале не заданы");
                return true;
            }

            Logger.Info("Терминал сертифицирован. Необходима пользовательская авторизация");
            return false;
        }

        /// <summary>
        /// Runs a local check and turns its result into success or error handling; a null action
        /// counts as a failure.
        /// </summary>
        private void Authenticate(Func<bool> action)
        {
            if (action == null)
            {
                Logger.Warn("Не задано действие для исполнения");
                AuthenticateError();
                return;
            }

            if (action())
            {
                AuthenticateSuccess();
            }
            else
            {
                AuthenticateError();
            }
        }

        /// <summary>
        /// Takes the bool result from IAuthorizer.Login and applies the same success and error
        /// handling.
        /// </summary>
        private void Authenticate(bool isAutenticated)
        {
            if (isAutenticated)
            {
                AuthenticateSuccess();
            }
            else
            {
                AuthenticateError();
            }
        }

        private void AuthenticateError()
        {
            // The log records only the login, never the typed password.
            Logger.Warn("Пароль для входу в сервісне меню вказано не вірно (логін: " + _login + ").");
            InvalidPassword.Visibility = Visibility.Visible;

            // Once this attempt leaves login locked, the page exits to the start screen instead of
            // waiting for more input.
            if (_authorizer.IsLoginLocked())
            {
                ButtonExitClick(this, null);
            }
        }

        private void AuthenticateSuccess()
        {
            // A user whose group profile is survey-only goes straight to the survey test command
            // and never reaches the service menu.
            if(ServiceMenuContext.Instance.UserGroupProfileId.HasValue)
            {
                ServiceMenuContext.Instance.IsOnlySurvey = DBContext.UserManager.IsOnlySurvey(ServiceMenuContext.Instance.UserGroupProfileId);

                if(ServiceMenuContext.Instance.IsOnlySurvey == true)
                {
                    SurveyCommands.StartTestCommand.Execute(null);
                    return;
                }
            }

            Dispatcher.Controls.Page page;
            var validator = ModuleContext.CashValidator;
            // A jammed validator opens ServiceMenuBase with argument 1 instead of the default
            // constructor.
            if (validator != null && validator.CurrentState == ValidatorState.Jammed)
            {
                page = new ServiceMenuBase(1) {};
            }
            else
            {
                page = new ServiceMenuBase {};
            }

            UIDispatcher.LoadPage(page);
        }

        /// <summary>
        /// Encodes the text as UTF-8, hashes it with MD5 and writes each of the 16 bytes as two
        /// uppercase hex digits, giving 32 characters; for example, byte 0x0A becomes "0A". Any
        /// exception is logged and yields an empty string.
        /// </summary>
        private string GetPasswordMd5Hash(string md5Password)
        {
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(md5Password);
                var md5Provider = new MD5CryptoServiceProvider();
                var hashBytes = md5Provider.ComputeHash(data);
                StringBuilder builder = new StringBuilder();
                foreach (byte hashByte in hashBytes)
                {
                    builder.AppendFormat("{0:X2}", hashByte);
                }

                return builder.ToString();
            }
            catch(Exception e)
            {
                Logger.Error(e.Message);
                return string.Empty;
            }
        }

        private void GridKeyboardClick(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as Button;
            // Tab, Erase and Enter have their own handlers, so the grid-wide click ignores them.
            if (Equals(button, buttonTab) || Equals(button, buttonErase) || Equals(button, buttonEnter))
                return;

            if (button != null)
            {
                // Each box accepts at most 20 characters; further keys are dropped. Content that
                // is not a string appends nothing.
                if (Equals(ActiveTextBox, BoxLogin))
                {
                    if (_login.Length < 20)
                    {
                        _login += button.Content as string;
                        BoxLogin.Text = _login;
                    }
                }
                else if (Equals(ActiveTextBox, BoxPassword))
                {
                    if (_password.Length < 20)
                    {
                        _password += button.Content as string;
                        BoxPassword.Text = new string('●', _password.Length);
                    }
                }
            }

            // Shift works one key at a time: any key other than the Shift buttons unchecks both.
            // CapsLock stays as it is.
            if (e.Source != buttonRightShift && e.Source != buttonLeftShift)
            {
                buttonRightShift.IsChecked = false;
                buttonLeftShift.IsChecked = false;
            }

            InvalidPassword.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the plain password only while the button is held down; releasing it masks the box
        /// again.
        /// </summary>
        private void DispalyPasswdBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DispalyPasswdBtn.Content = "●";
            SetUnmaskedPassword();
        }

        private void DispalyPasswdBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            DispalyPasswdBtn.Content = "☻";
            SetMaskedPassword();
        }

        private void SetMaskedPassword()
        {
            // Rebuilds the mask from the buffer length, so it always matches the number of
            // characters typed.
            BoxPassword.Text = new string('●', _password.Length);
        }

        private void SetUnmaskedPassword()
        {
            BoxPassword.Text = _password;
        }
    }
}
