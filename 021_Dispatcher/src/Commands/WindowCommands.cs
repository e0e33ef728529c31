using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using AutoMapper;

using Interfaces.ClientService;
using Interfaces.RequisitesValidation;
using Interfaces.UI.Interfaces;

using log4net;

using Newtonsoft.Json;

using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Commissions;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.CommunalProperties.DTO;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Validation;

using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Dispatcher.MessageBoxes;
using Dispatcher.Xaml;
using Dispatcher.Xaml.Communal;
using Dispatcher.Xaml.PersonalArea.Helpers;

using Network.ServiceClients.Model;

using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Commands
{
    /// <summary>
    /// Shared commands bound from views. Each holds no state of its own and reads the current
    /// session through ModuleContext, ServiceContext and UIDispatcher at the moment it runs.
    /// </summary>
    public static class WindowCommands
    {
        private static readonly ILog Logger = LogManager.GetLogger("WindowCommandsLogger");

        /// <summary>
        /// Maps the current page to the next entry page for LoadNextEnterPage. Only pages listed
        /// here may use that command; any other current page makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, string> pageOrder = new Dictionary<string, string>()
        {
            { "ProductOrder/ProductInfo", "ProductOrder/PhoneEnter" }
        };

        /// <summary>
        /// Команда, которая закрывает диалоговое окно.
        /// </summary>
        public static readonly ICommand CloseDialogWindow = new RelayCommand(
            o =>
            {
                // Only a boxed true closes the popup-style dialog. Null, false or any non-bool
                // parameter closes the regular dialog.
                if (o is bool && (bool)o)
                    UIDispatcher.CloseDialogWindowForPopup();
                else
                    UIDispatcher.CloseDialogWindow();
            });

        /// <summary>
        /// Команда для перехода на главную страницу.
        /// </summary>
        public static readonly ICommand GoToMainMenu = new RelayCommand(
            o =>
            {
                // Checked in priority order: a signed-in personal-area client wins over an
                // identity skin, and the default page is the fallback. The command is disabled
                // only when already on Services at the root group (GroupId 0).
                if (DependencyManager.Resolve<PersonalAreaSession>().Client != null)
                    UIDispatcher.LoadPage(PersonalAreaPages.MainPage);
                else if (UIDispatcher.SkinManager.ActiveSkin.IsIdentity)
                    UIDispatcher.LoadServicesPage();
                else
                    UIDispatcher.LoadDefaultPage();
            }, o => UIDispatcher.CurrentPage != "Services" || ServiceContext.ServicesContext.GroupId != 0);

        /// <summary>
        /// Комманда выхода из сервиса и возврата на страницу выбора услуг.
        /// </summary>
        public static readonly ICommand ReturnFromService = new RelayCommand(o =>
        {
            UIDispatcher.ReturnFromService();
        });

        /// <summary>
        /// Команда для перехода между страницами ввода.
        /// </summary>
        public static readonly ICommand LoadPreviousPage = new RelayCommand(
            o =>
            {
                UIDispatcher.GoToPreviousPage();
            });

        /// <summary>
        /// Команда для перехода между страницами ввода.
        /// </summary>
        public static readonly ICommand LoadNextEnterPage = new RelayCommand(
            o =>
            {
                // Throws if the current page is not a key of pageOrder.
                UIDispatcher.LoadPage(pageOrder[UIDispatcher.CurrentPage]);
            });

        /// <summary>
        /// Команда повторения платежа.
        /// </summary>
        public static readonly ICommand RepeatService = new RelayCommand(
            o =>
            {
                var serviceId = ModuleContext.ClientServiceManager.CurrentItem.ServiceId;
                ModuleContext.ClientServiceContext.LoadService(serviceId);
            });

        /// <summary>
        /// Подтверждает повторный ввод кода и возвращает назад в шаблон.
        /// </summary>
        public static readonly ICommand UpdateCnsAndLoadPreviousPage = new RelayCommand(
            o =>
            {
                // Both the code id and the sender type must be present to report the used
                // confirmation type. Otherwise the command just goes back.
                long? clientCnsId = ModuleContext.ClientServiceManager.ClientCnsId;
                CodeSender? senderType = ModuleContext.ClientServiceManager.GlobalVariables.Value<CodeSender>("CodeSender");

                if (clientCnsId.HasValue && senderType.HasValue)
                {
                    // The validation window and timer are shown on the UI thread before the send
                    // starts, so the screen is covered while the background call runs.
                    UIDispatcher.ShowValidationWindow();
                    UIDispatcher.StartTimer();

                    // в фоновом потоке без ждалки, чтобы не тормозить работу на время отправки пакета
                    Run.OnBackgroundThread(() =>
                    {
                        try
                        {
                            using (var pvs = ModuleContext.ConnectionManager.PhoneNumberVerificationService)
                            {
                                Logger.Info($"Відправка інформації про використний тип підтверження ({senderType}).");
                                // ClientCnsId is read again at send time rather than taken from
                                // clientCnsId. If it has been cleared since the check,
                                // GetValueOrDefault sends 0.
                                var result = pvs.UpdateUsedCns(new UpdateUsedCnsRequest(ModuleContext.ClientServiceManager.ClientCnsId.GetValueOrDefault(), senderType.Value));

                                // A null result or Result == false only skips the success log.
                                // Navigation still happens in finally.
                                if (result?.Result == true)
                                    Logger.Info($"Використний тип підтверження ({senderType}) відправлено.");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures are only logged, so the client is never stopped by a failed
                            // report.
                            Logger.Info($"Не вдалося відправити використний тип підтверження ({senderType}).");
                            Logger.Error(ex.Message, ex);
                        }
                        finally
                        {
                            // Runs after success, failure or exception alike, so the user always
                            // returns to the previous page.
                            LoadPreviousPage.Execute(o);
                        }
                    });
                }
                else
                    LoadPreviousPage.Execute(o);
            }
        );

        /// <summary>
        /// Команда для перехода на страницу с указанным именем.
        /// </summary>
        public static readonly ICommand LoadPage = new RelayCommand(
            o =>
            {
                // A null parameter only logs a warning. Any other object is used through ToString
                // as the page name.
                if (o != null)
                {
                    UIDispatcher.LoadPage(o.ToString());
                }
                else
                {
                    Logger.Warn("Не задана страница для перехода");
                }
            });

        /// <summary>
        /// Команда перехода на следующую страницу из выбранного метода оплаты.
        /// </summary>
        public static readonly ICommand PaymentMethodLoadNextPage = new RelayCommand(
            o =>
            {
                // The router chosen by the current pay method decides the next page from the
                // current page name.
                RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod).LoadNextPage(UIDispatcher.CurrentPage);
            });

        /// <summary>
        /// Команда перехода на следующую страницу из выбранного метода оплаты,
        /// основываясь на истории переходов, пропуская зоны которые должны быть проигнорированы.
        /// </summary>
        public static readonly ICommand PaymentMethodLoadNextPageSkipClientIdentificattion = new RelayCommand(
            o =>
            {
                // The next page is worked out from the last history page outside the
                // PhoneNumberVerification area, so the verification pages are not used as the
                // starting point.
                RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod).LoadNextPage(UIDispatcher.GetLastPageHistoryWithSkipAreas("PhoneNumberVerification"));
            });

        /// <summary>
        /// Команда перехода на страницу перечня услуг в группе.
        /// </summary>
        public static readonly ICommand LoadMultiplyServices = new RelayCommand(
            o =>
            {
                // The group is reset before Update so the list is built from the top level rather
                // than the last opened group. The command is enabled only while fewer services are
                // added than UISettings.MaxServicesAmount.
                ServiceContext.MultipleServicesContext.ResetGroup();
                ServiceContext.MultipleServicesContext.Update();
                UIDispatcher.ShowDialogWindow("MultiplyServices/MultiplyServicesShow");
            },
                o => ModuleContext.ClientServiceManager.ClientServices.Count < ModuleContext.Settings.UISettings.MaxServicesAmount);


        /// <summary>
        /// Команда перехода на страницу перечня услуг в группе в окне.
        /// </summary>
        public static readonly ICommand LoadMultiplyServicesShow = new RelayCommand(
            o =>
            {
                // The services page is loaded first so that the dialog opened next sits over it.
                UIDispatcher.LoadMultipleServicesPage();
                LoadMultiplyServices.Execute(null);
            });

        /// <summary>
        /// Команда запуска валидации реквизитов.
        /// </summary>
        public static readonly ICommand Validate = new RelayCommand(
            o =>
            {
                ValidationParam validParam = null;
                // A null or empty parameter validates with null; any other text becomes the
                // ValidationParam. The command is disabled while a validation runs and also when
                // RequisitesValidator is null, because null == false is false.
                var urlTemplateParam = (o != null) ? o.ToString() : null;
                if (!string.IsNullOrEmpty(urlTemplateParam))
                {
                    validParam = new ValidationParam(urlTemplateParam);
                }
                ModuleContext.RequisitesValidator.BeginValidate(validParam);
            },
                o => ModuleContext.RequisitesValidator?.ValidationInProgress == false);

        /// <summary>
        /// Команда перехода на страницу калькулятора комиссий.
        /// </summary>
        public static readonly ICommand GoToCalculatorPage = new RelayCommand(
            o =>
            {
                // The current page is passed as the page parameter. The command is disabled when
                // ClientServiceManager is null.
                UIDispatcher.LoadPage<string>("Comissions", UIDispatcher.CurrentPage);
            },
            ce => ModuleContext.ClientServiceManager?.IsCalculatorButtonDisabled == false);

        /// <summary>
        /// Команда запуска валидации реквизитов с проверкой обязательности ввода суммы.
        /// </summary>
        public static readonly ICommand FixedPriceValidate = new RelayCommand(
            o =>
            {
                // A parameter that does not parse as a bool leaves CheckingWithRequiredAmount
                // false.
                Boolean.TryParse(o?.ToString(), out bool CheckingWithRequiredAmount);

                var clientService = ModuleContext.ClientServiceManager;

                // An entered amount switches the item to the VAT commission processor and
                // fixed-price mode. With no amount, the standard processor is restored, so
                // repeated runs never keep the old mode.
                if (clientService.CurrentItem.UserMoneyInput != null)
                {
                    // Инициализируем реализацию метода расчета комиссии для его соответствия фиксированной сумме
                    clientService.CurrentItem.CommissionProcessor = new CommissionProcessorVat();
                    clientService.CurrentItem.IsFixedPrice = true;
                }
                else
                {
                    clientService.CurrentItem.CommissionProcessor = new CommissionProcessorStandart();
                    clientService.CurrentItem.IsFixedPrice = false;
                }

                //CheckingWithRequiredAmount - флаг добавлен для проверки реквизита обязательного пополнения суммы (в сервисах  - например Электронные деньги).
                if (clientService.CurrentItem.UserMoneyInput == null &&
                    ModuleContext.ServiceDictionary.GetValue<bool>("RequiresAmount", CheckingWithRequiredAmount)
                        )
                {
                    // A required amount is missing, so neither pay_sum nor validation is touched.
                    UIDispatcher.ShowTextMessageBox(1687, 30);
                    return;
                }

                // When no amount was entered and none is required, pay_sum is set to 0.
                ModuleContext.ClientServiceContext.UserVariables["pay_sum"] = ModuleContext.ClientServiceManager.CurrentItem.UserMoneyInput.GetValueOrDefault();

                ModuleContext.RequisitesValidator.BeginValidate(null);
            },
            o => ModuleContext.RequisitesValidator?.ValidationInProgress == false);

        /// <summary>
        /// Команда перехода на страницу перечня услуг в группе.
        /// </summary>
        public static readonly ICommand LoadMultiServicesPage = new RelayCommand(
            o =>
            {
                UIDispatcher.LoadMultipleServicesPage();
            });

        /// <summary>
        /// Команда перехода на страницу перечня услуг в группе без заполнения истории переходов.
        /// </summary>
        public static readonly ICommand LoadMultiServicesPageWithoutPushCurrentPageToHisory = new RelayCommand(
            o =>
            {
                UIDispatcher.LoadMultipleServicesPage(true);
            });

        /// <summary>
        /// Команда перехода к верификации клиента.
        /// </summary>
        public static readonly ICommand LoadStartVerificationPage = new RelayCommand(
            o =>
            {
                var clientServices = o as ICollection<IClientService>;
                // Stores the page the verification was started from, so the flow can return there.
                ModuleContext.ClientServiceContext.AllVariables["Verification.InitialPage", default(VariableType)] = UIDispatcher.CurrentPage;

                var currentDenomination = ModuleContext.PaymentsReceiver.CurrentDenomination;
                var maxPossibleCash = ModuleContext.ClientServiceManager.MaxPossibleCash;

                // Payment and cash intake are paused when the pending banknote is above the
                // remaining possible cash, or when any cash has already been paid.
                if ((currentDenomination > maxPossibleCash && currentDenomination != null) || ModuleContext.ClientServiceManager.PaidCash > decimal.Zero)
                {
                    ModuleContext.ClientServiceContext.PausePayment();
                    ModuleContext.PaymentsReceiver.PauseReceive();
                }

                VerificationManager.StartVerification(clientServices);
            },
            o => ModuleContext.ClientServiceManager.CanBeVerified);

        /// <summary>
        /// Показывает диалоговое окошко, если клиент подтвердит, открывает окно верифкации, иначе возвращает в исходную страницу.
        /// </summary>
        public static readonly ICommand ShowMessageBoxAndLoadStartVerificationPage = new RelayCommand(
            o =>
            {
                // On confirm, the optional Action parameter runs before verification starts. On
                // decline, the client leaves the service.
                UIDispatcher.ShowDialogWindowMessageBox(2840, 30, false, true,
                approve: () =>
                {
                    Logger.Info("Клієнт погодився пройти верифікацію, відкриваємо вікно верифікації...");
                    (o as Action)?.Invoke();
                    // Passes null, so StartVerification receives no explicit service collection.
                    LoadStartVerificationPage.Execute(null);
                },
                reject: () =>
                {
                    Logger.Info("Клієнт відмовився пройти верифікацію, виходимо з сервісу...");
                    ReturnFromService.Execute(o);
                });
            }, o => ModuleContext.ClientServiceManager.CanBeVerified);

        /// <summary>
        /// Открывает страницу выбора метода проведения платежа для нескольких услуг.
        /// </summary>
        public static readonly ICommand LoadPaymentMethodPage = new RelayCommand(
            o =>
            {
                UIDispatcher.LoadPage("MultiplyServices/ChoosePaymentMethod");
            });

        public static readonly ICommand LoadSummaryPage = new RelayCommand(
            o =>
            {
                UIDispatcher.LoadSummaryOrReceivePaymentPage();
            });

        public static readonly ICommand LoadDefaultPage = new RelayCommand(
            o =>
            {
                UIDispatcher.LoadDefaultPage();
            });

        public static readonly ICommand OpenInfoPage = new RelayCommand(
            o =>
            {
                // во избежания кучи проблем (закрытие окошки, переход по цепочке, вход в сервис)
                // решено показывать, как если бы будте открыти в самом окошке
                // сдедовательно в других месторасположениях будет не возможно открыть окошко по нажатию на кнопочку
                UIDispatcher.ShowMessageBox(new InfoPage(), 60);
            });

        public static readonly ICommand ShowMoneyInputKeyboard = new RelayCommand(
            o =>
            {
                UIDispatcher.ShowMoneyInputKeyboard();
            });

        public static readonly ICommand SelectValueCommand = new RelayCommand(o =>
        {
            // Any parameter other than SelectValueData is ignored.
            if (!(o is SelectValueData data))
            {
                return;
            }

            // мапим из того, что пришло с сервера + проставляем значения из пользовательского ввода если есть.
            var dto = Mapper.Map<SelectValue, CommunalSelectValueDTO>(data.Value);

            var clientService = ModuleContext.ClientServiceManager.CurrentItem;

            // The previous communal info is dropped before the new selection is validated.
            clientService.CommunalInfoContext = null;

            // подготавливаем к отправке в верификатор.
            clientService.Variables.SetValue("communal_selected_value_data", JsonConvert.SerializeObject(dto), VariableType.System);

            // кладём в резерв исходный шаблон.
            clientService.Variables.MoveToReserv("communal_select_value_page_template");

            // ShowValidationScreen and OverrideServiceState are set only for this selection
            // validation.
            ModuleContext.RequisitesValidator.BeginValidate(new ValidationParam("communal_select_value_validation")
            {
                ShowValidationScreen = true,
                OverrideServiceState = true
            });
        });
    }
}
