/*
 * Holds the page navigation of the dispatcher window: loading a page by name or as a ready Page
 * object, keeping a back history, and choosing which page comes next in the service, validation
 * and payment flows. Each page load goes through LoadPageInner or LoadPage(Page), which stop the
 * timer, block input to the main window, close the dialog, push the page being left onto
 * PageLoadingHistory and then show the new page. The history is a stack of (area, page name)
 * pairs, and BackUppedVariables keeps a list of client services for each pushed page name. The
 * Pop, Peek and Remove helpers walk that stack, and the routing methods read the client service
 * context to decide where to go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Timers;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.Device.Dispenser;
using Dispatcher.Commands;
using Dispatcher.Context;
using static Dispatcher.Context.ServiceContext;
using Dispatcher.Controls;
using Dispatcher.Controls.Containers;
using Dispatcher.Extensions;
using Dispatcher.Xaml;
using Dispatcher.Xaml.MultiplyServices;
using Network.ServiceClients;
using Network.ServiceClients.Model;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Payments;
using System.Xml.Linq;
using System.Windows.Input;
using Utilities;
using Utilities.ExtensionHelpers;
using LocalStorage;
using System.IO;
using Dispatcher.Xaml.PaymentBatch;
using Dispatcher.Xaml.PersonalArea;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Dispatcher.Helpers.Router;
using Garvifen.BusinessObjects.Service;

namespace Dispatcher.Helpers
{
    public static partial class UIDispatcher
    {
        /// <summary>
        /// Загрузка страницы
        /// </summary>
        /// <param name="pageName">Имя открытой страницы</param>
        /// <param name="createPage">Method to create page.</param>
        /// <param name="isBackProcess">Назад</param>
        /// <param name="reloadPage">Перезагрузка страницы</param>
        /// <param name="showTimer">True если нужно показывать таймер</param>
        /// <param name="overrideUids">Подмена словаря текстов</param>
        /// <param name="actionAfterLoad">Действие после загрузки страницы</param>
        /// <param name="needCloseDialogWindow">Надо ли закыват диалоговое окно</param>
        /// <param name="pushToHistory">False keeps the page being left out of the history</param>
        static void LoadPageInner(string pageName, Func<Uri, Dispatcher.Controls.Page> createPage,
            bool isBackProcess, bool reloadPage, bool showTimer,
            Dictionary<string, string> overrideUids = null,
            Action actionAfterLoad = null, bool needCloseDialogWindow = true, bool pushToHistory = true)
        {
            // Kept so that a failed load can put CurrentPage back and so that the log line can
            // show the move from the old page to the new one.
            var previousPage = CurrentPage;
            try
            {
                if (string.IsNullOrEmpty(pageName))
                {
                    return;
                }

                // Loading the page that is already shown does nothing unless reloadPage is set.
                // For example, a second load of "Services" while CurrentPage is "Services" returns
                // here.
                if (!reloadPage && pageName == CurrentPage)
                {
                    return;
                }

                // Input to the main window is switched off for the length of the load. This method
                // never switches it back on.
                TimerControl.StopTimer();
                PressWaitTimer.Start();
                MainWindow.IsHitTestVisible = false;

                HideKeyboard();

                // The dialog stays open on pages listed in NotCloseValidationWindowPages, when the
                // caller asks for it, or when the popup shown is the one stored in
                // _popupKeptOnPageLoad.
                if (!NotCloseValidationWindowPages.Contains(pageName) & needCloseDialogWindow
                    && (_popupKeptOnPageLoad == null || !ReferenceEquals(_popupKeptOnPageLoad, PopupContent)))
                {
                    CloseDialogWindow();
                }

                // A back load never pushes, so going back does not add the page being left on top
                // of the one it returns to. Pages in PagesNotForHistory are never recorded.
                if (CurrentPage != null &&
                    !PagesNotForHistory.Contains(CurrentPage) &&
                    !isBackProcess && pushToHistory)
                {
                    PushPageToHistory(ScreenContent as Page, CurrentPage);
                }

                // On a clearing page the client session is torn down. Login tasks are cleared
                // except for the personal area main page, a running requisites validation is
                // aborted, and the dispenser is retained when it needs releasing.
                if (IsClearPage(pageName))
                {
                    if (pageName != PersonalAreaPages.MainPage)
                    {
                        DependencyManager.Resolve<PersonalAreaSession>().ClearLoginTasks();
                    }

                    var validator = DependencyManager.Resolve<Interfaces.RequisitesValidation.IRequisitesValidator>();
                    if (validator.ValidationInProgress)
                    {
                        validator.Abort();
                    }

                    var dispenserDevice = DependencyManager.Resolve<IDispenserManager>();
                    if (dispenserDevice?.ReleaseRequired == true)
                    {
                        dispenserDevice.Retain();
                    }

                    // The phone number is read before ClearClientContext wipes the user variables,
                    // so the last entered phone survives the reset.
                    var enteredPhone = ModuleContext.ClientServiceContext.UserVariables.ValueFor<string>("tel_number");
                    if (!string.IsNullOrEmpty(enteredPhone))
                    {
                        ModuleContext.ClientServiceManager.LastEnteredPhone = enteredPhone;
                    }

                    ClearClientContext();
                    // Only the services page also clears the advertisement container.
                    if (pageName == ServicesPage)
                    {
                        AdContainer.ClearAd();
                    }
                }

                if (IsClearClientContext(pageName))
                {
                    DependencyManager.Resolve<PersonalAreaSession>().Clear();
                }

                // Going back to a money receive page while the pay method is the card reader
                // checks the services again for client confirmation.
                if (isBackProcess)
                {
                    var paymentMethodType = PaymentMethodExtensions.PayMethodType(ModuleContext.ClientServiceContext.PayMethod);
                    var cardReader = (int)PaymentMethodTypes.CardReader.GetId();
                    if (paymentMethodType == cardReader && MoneyReceivePages.Contains(pageName))
                    {
                        ModuleContext.ClientServiceContext.CheckServicesForClientConfirmation();
                    }
                }

                // Override texts are emptied on every load, so a previous page's overrides never
                // carry over to the next one.
                ModuleContext.ClientServiceContext.OverrideUids.Variables.Clear();
                ModuleContext.ClientServiceContext.UpdateOverrideUids(overrideUids);

                // CurrentPage is set before the page is created. The IOException handler resets it
                // if the XAML cannot be loaded.
                CurrentPage = pageName;

                SetWindowShiftTimer();

                // The page name is a path under Xaml. For example,
                // "MultiplyServices/FamilnyjValidationInfo" becomes
                // "Dispatcher;Component/Xaml/MultiplyServices/FamilnyjValidationInfo.xaml".
                var newUri = new Uri($"Dispatcher;Component/Xaml/{pageName}.xaml", UriKind.Relative);
                var newPage = createPage(newUri);
                newPage.ShowTimer = showTimer;
                ScreenContent = newPage;

                // Runs after the page is assigned to ScreenContent but before its after-load
                // tasks.
                actionAfterLoad?.Invoke();

                // Evaluated after CurrentPage has changed, so it tests the page just loaded.
                if (IsStartOrDefaultPage)
                {
                    DependencyManager.Resolve<Interfaces.PaymentReceiver.IPaymentsReceiver>()?.ApplayErrorTypesAfterDefaultPage();
                    InvokeActionAfterLoadDefaultPage();
                }

                newPage?.RunAfterLoadPageTasks();
                Logger.InfoFormat("Загрузка страницы {0} => {1}", previousPage, CurrentPage);
            }
            catch (IOException e)
            {
                // A missing page takes back the history entry pushed for the page being left,
                // unless this was a back load, and leaves the old page as current.
                Logger.Fatal("Страница не найдена", e);
                if (!isBackProcess)
                {
                    PopPageFromHistory(out _);
                }

                CurrentPage = previousPage;
            }
            catch (Exception e)
            {
                // Any other failure shuts the application down with exit code 1.
                Logger.Error("Критическая ошибка, будет произведена перезагрузка", e);
                RestartSoftware();
            }
        }

        /// <summary>
        /// Returns the page name of the top history entry and gives its area through the out
        /// parameter. On an empty history both are null.
        /// </summary>
        private static string PopPageFromHistory(out string area)
        {
            if (!PageLoadingHistory.Any())
            {
                area = null;
                return null;
            }

            var curKeyValuePair = PageLoadingHistory.Pop();

            return ParsePageName(out area, curKeyValuePair);
        }

        /// <summary>
        /// Same as PopPageFromHistory but leaves the entry on the stack.
        /// </summary>
        private static string PeekPageFromHistory(out string area)
        {
            if (!PageLoadingHistory.Any())
            {
                area = null;
                return null;
            }

            var curKeyValuePair = PageLoadingHistory.Peek();

            return ParsePageName(out area, curKeyValuePair);
        }

        /// <summary>
        /// In each history entry the key holds the page area and the value holds the page name.
        /// </summary>
        private static string ParsePageName(out string area, KeyValuePair<string, string> entry)
        {
            area = entry.Key;
            return entry.Value;
        }

        private static void PushPageToHistory(Page currentPage, string currentPageName)
        {
            // A null or empty name is not recorded, and no service snapshot is stored for it.
            if (string.IsNullOrEmpty(currentPageName))
            {
                return;
            }

            // The area comes from the page object and may be null when ScreenContent is not a
            // Page.
            PageLoadingHistory.Push(new KeyValuePair<string, string>(currentPage?.PageArea, currentPageName));
            // ToList stores a new list, so later adds and removes in the manager do not change the
            // snapshot. A later push of the same page name replaces the earlier snapshot.
            BackUppedVariables[currentPageName] = ClientServiceManager.ClientServices.ToList();
        }

        /// <summary>
        /// The client services as they were when each page of the history was left, by page name,
        /// for GoToPreviousPage(backUppedVariables: true).
        /// </summary>
        private static readonly Dictionary<string, List<IClientService>> BackUppedVariables = new Dictionary<string, List<IClientService>>();

        /// <summary>
        /// Puts the client services back as they were when pageName was left: services added since
        /// are removed, removed ones are added again.
        /// </summary>
        private static void RestoreBackUppedVariables(string pageName)
        {
            // A page that has no snapshot leaves the services as they are.
            if (!BackUppedVariables.TryGetValue(pageName, out var services))
            {
                return;
            }
            // ToList is taken before removing, so the manager's collection is not changed while it
            // is being enumerated. For example, with a snapshot of [A, B] and current services [A,
            // C], C is removed and B is added back, giving [A, B].
            foreach (var added in ClientServiceManager.ClientServices.Except(services).ToList())
            {
                ClientServiceManager.RemoveVariable(added);
            }
            foreach (var removed in services.Where(x => !ClientServiceManager.ContainsVariable(x)))
            {
                ClientServiceManager.AddVariable(removed);
            }
        }


        /// <summary>
        /// Resets the service context, the whole back history and every service snapshot, then
        /// refreshes both services contexts so their views match the emptied state.
        /// </summary>
        public static void ClearClientContext()
        {
            ServicesContext.IsButtonView = false;
            ModuleContext.ClientServiceContext.ClearContext(true);
            PageLoadingHistory.Clear();
            BackUppedVariables.Clear();
            ServicesContext.Update();
            MultipleServicesContext.Update();
        }

        /// <summary>
        /// Shows a page object that is already built, without a XAML lookup. Unlike LoadPageInner,
        /// it always closes the dialog and records history only when asked.
        /// </summary>
        public static void LoadPage(Page page, bool pushCurrPageToHistory = false)
        {
            try
            {
               
                TimerControl.StopTimer();
                PressWaitTimer.Start();
                MainWindow.IsHitTestVisible = false;
                HideKeyboard();
                CloseDialogWindow();

                // The push is skipped when the top history entry already names the current page,
                // so repeated loads do not stack duplicate entries.
                if (pushCurrPageToHistory &&
                    CurrentPage != null &&
                    !PagesNotForHistory.Contains(CurrentPage) &&
                    PeekPageFromHistory(out _) != CurrentPage)
                {
                    PushPageToHistory(ScreenContent as Page, CurrentPage);
                }

                // The page's Name becomes CurrentPage, so history and page comparisons use that
                // name.
                CurrentPage = page.Name;
                SetWindowShiftTimer();
                ScreenContent = page;
                page?.RunAfterLoadPageTasks();
                Logger.InfoFormat("Загрузка страницы {0} => {1}", PreviousPage, CurrentPage);

            }
            catch (IOException e)
            {
                Logger.Fatal("Страница не найдена", e);
                CurrentPage = PreviousPage;
            }
            catch (Exception e)
            {
                Logger.Error("Критическая ошибка, будет произведена перезагрузка", e);
                RestartSoftware();
            }
        }

        public static void LoadDefaultPageWithService()
        {
            try
            {
                // Selects the service group of the current service before going to the start page.
                // A failure here is only logged as a warning and the start page still loads.
                if (ModuleContext.ClientServiceManager.CurrentItem.Service.Service != null)
                    ServicesContext.GroupId = ModuleContext.ClientServiceManager.CurrentItem.Service.Service.ServicesGroup.GroupID;
            }
            catch (Exception e)
            {
                Logger.Warn(e);
            }
            LoadPage(StartPage, false, false, true);
        }

        public static void LoadDefaultPage()
        {
            // Leaves the flow completely: closes the dialog, resets the chosen group and analytics
            // variables, then loads the start page.
            CloseDialogWindow();
            ServicesContext.ResetGroup();
            ModuleContext.ClientServiceContext.ClearVarsForAnalytics();
            LoadStartPage();
        }

        public static void ReturnFromService()
        {
            // With template creation the added services are cleared and the client returns to the
            // page before.
            if (ModuleContext.ClientServiceContext.IsAddTemplate) //если просто вызвалось создание шаблона без услуг из них, сервис не сетается как текущий
            {
                ClientServiceManager.Clear();
                GoToPreviousPage(needCloseDialogWindow: true);
                return;
            }

            // With several services, invalid ones are removed first. Then an order product leads
            // to the services page, a personal-area template payment leads back, and a removal
            // leads to the multiple services page as a back load. If none of these holds, no page
            // is loaded.
            if (ModuleContext.ClientServiceManager.ClientServices.Count > 1)
            {
                var isDeletedInvalidService = ModuleContext.ClientServiceContext.RemoveInvalidServices();

                var containsOrderProduct = ModuleContext.ClientServiceContext.AllVariables.HasVariable("orders_products");
                var paymentFromTemplate =
                    ModuleContext.ClientServiceManager.ClientServices.Any(
                        s => s.PaymentSource == PaymentSource.PersonalAccountPaymentTemplate);

                if (containsOrderProduct)
                {
                    LoadServicesPage();
                    return;
                }

                if (paymentFromTemplate)
                {
                    GoToPreviousPage(needCloseDialogWindow: true);
                    return;
                }

                if (isDeletedInvalidService
                    && !containsOrderProduct
                    && !paymentFromTemplate)
                {
                    LoadMultipleServicesPage(true);
                    return;
                }
            }
            else
            {
                // With a single service, the button for the current service is opened on the
                // services page, unless the services page failed to load or the button type is 4
                // or 6.
                var button = DBContext.ServiceManager.ButtonInfoToShow(ModuleContext.ClientServiceContext.CurrentServiceID);
                LoadServicesPage();
                if (button != null &&
                    CurrentPage == ServicesPage &&
                    button.TypeID != 4 && button.TypeID != 6)
                    OpenButtonView(button);
            }
        }

        public static void LoadEntryPage(bool isBackProcess = false)
        {
            // With no services the start page is shown instead.
            if (ModuleContext.ClientServiceManager.ClientServices.Count > 0)
            {
                // When the page before was already this entry page, its history entry is dropped
                // and the load counts as a back load, so the entry page does not appear twice in
                // the history.
                if (PreviousPage == ClientServiceManager.CurrentItem.EntryPage)
                {
                    PopPageFromHistory(out _);
                    isBackProcess = true;
                }
                LoadEntryPage(ClientServiceManager.CurrentItem, isBackProcess);
            }
            else
            {
                LoadPage(StartPage, false, false, true);
            }
        }

        public static void LoadEntryPage(IClientService variable, bool isBackProcess = false)
        {
            // Loads the service's own entry page with reload off and the timer shown.
            LoadPage(variable.EntryPage, isBackProcess, false, true);
        }

        public static void ReturnFromPaymentPage()
        {
            // Если дошли до этого метода при обратной загрузке в пакете, то всегда возвращаемся на страницу с пакетами
            if ((ModuleContext.ClientServiceContext?.IsBatchContext ?? false)
                && PreviousPage == PaymentBatchListPage)
            {
                // The IsBackProcess flag tells the batch list page that it was reached by going
                // back.
                ClientServiceManager?.GlobalVariables.SetValue("IsBackProcess", true);
                GoToPreviousPage(needCloseDialogWindow: true);
            }
            else if (CurrentPage == MultipleServicesCashReceivePage && PreviousPage == MultiplyServices)
            {
                // Applies only when no service may be edited on the multiple services page and the
                // current item's parent has order products. The child services are then folded
                // back into the parent and the flow returns past the multiple services page.
                if (ModuleContext.ClientServiceManager.ClientServices.All(x => x.ProhibitEditingOnMultipleServicesPage) &&
                    (ModuleContext.ClientServiceManager.CurrentItem?.ParentService?.HasNotNullVariable("orders_products") ?? false))
                {
                    ClientServiceManager.ReplaceChildervicesWithParentService(ClientServiceManager.CurrentItem
                        .ParentService);
                    ClientServiceManager.GlobalVariables.RemoveVariable("SkipMultiplyServicesPageProceed");
                    var previousPage = PopPageFromHistory(out _);
                    // Pops every MultiplyServices entry in a row. For example, with the top of the
                    // history [MultiplyServices, MultiplyServices, Services], the load goes to
                    // Services.
                    while (PageLoadingHistory.Any() && previousPage == MultiplyServices)
                    {
                        previousPage = PopPageFromHistory(out _);
                    }

                    if (string.IsNullOrEmpty(previousPage))
                    {
                        LoadDefaultPage();
                    }

                    LoadPage(previousPage, true, false, true);
                }
                else
                {
                    GoToPreviousPage(needCloseDialogWindow: true);
                }
            }
            else
            {
                // Peek leaves the entry in place. It is popped below only when the validation page
                // about to load is that same entry.
                var previousPage = PeekPageFromHistory(out _);
                if (ClientServiceManager.ClientServices.Count > 1 && previousPage == MultiplyServices)
                {
                    LoadMultipleServicesPage(false);
                    return;
                }

                // The order of choices is: the multiple services page when several services came
                // from it, then the context's previous page, then the validation page, and finally
                // the service's entry page.
                var pageName = ModuleContext.ClientServiceContext.GetPreviousPage(ClientServiceManager.CurrentItem);
                if (!string.IsNullOrEmpty(pageName))
                {
                    LoadPage(pageName, false, false, true);
                    return;
                }

                pageName = ModuleContext.ClientServiceContext.GetValidationPage(ClientServiceManager.CurrentItem, out bool? needLoadPageBackst);
                if (string.IsNullOrEmpty(pageName))
                {
                    LoadEntryPage(ClientServiceManager.CurrentItem, false);
                    return;
                }

                // Dropping the matching top entry keeps the validation page from standing twice in
                // the history after the back load.
                if (previousPage == pageName)
                {
                    PopPageFromHistory(out _);
                }

                LoadPage(pageName, true, false, true);
            }
        }

        public static void LoadSummaryOrReceivePaymentPage()
        {
            // A multi-service flow goes to the multiple services page first. When that page is
            // already shown, the flow goes on to the single-item checks below.
            if (ClientServiceManager.ClientServices.Count > 1 || ModuleContext.ClientServiceContext.IsMultiService)
            {
                if (CurrentPage != MultiplyServices)
                {
                    LoadMultipleServicesPage();
                    return;
                }
            }

            // A fixed price with no minimum cash needs no money, so the item is paid and closed at
            // once and the final page shown.
            if (ClientServiceManager.CurrentItem.IsFixedPrice && 
                ClientServiceManager.CurrentItem.MinRequiredCash == 0)
            {
                ModuleContext.PaymentsReceiver.PayAndCloseCurrentItem();
                LoadFinalPage(ClientServiceManager.ClientServices);
            }
            else
            {
                LoadPaymentReceivePage();
            }
        }

        public static void LoadMultipleServicesValidationPage()
        {
            // The checks run in order: a validation for a service change goes straight to payment,
            // then the multi-service flow, then template creation, and otherwise the
            // single-service validation page.
            var isMultiService = ModuleContext.ClientServiceContext.IsMultiService ||
                                 ModuleContext.ServiceDictionary.GetValue<bool>("MultiServiceValidationPage");
            var isAddTemplate = ModuleContext.ClientServiceContext.IsAddTemplate;
            if (ModuleContext.ClientServiceContext.IsValidationForChangeService)
            {
                LoadPaymentReceivePage();
            }
            else if (isMultiService)
            {
                var pageName = ModuleContext.ClientServiceContext.GetValidationPage();
                if (!string.IsNullOrEmpty(pageName))
                {
                    LoadPage(pageName, false, false, true);
                    return;
                }

                // When the context names no validation page, the multiple services page is shown.
                LoadMultipleServicesPage();
            }
            else if (isAddTemplate)
            {
                LoadAddTemplatePage();
            }
            else
            {
                LoadValidationPage(true);
            }
        }

        public static void LoadMultipleServicesPage(bool isBackProcess = false)
        {
            ModuleContext.ClientServiceContext.IsMultiService = true;
            // Sets the multi-service flag, then shows the batch list in a batch context or the
            // multiple services page otherwise.
            LoadPage(ModuleContext.ClientServiceContext.IsBatchContext ? PaymentBatchListPage : MultiplyServices, isBackProcess, false, true);
        }

        public static void LoadMultipleServicesShow(bool isBackProcess = false)
        {
            ModuleContext.ClientServiceContext.IsMultiService = true;
            // Shows the list as a dialog window, not as a page, so the page history does not
            // change.
            ShowDialogWindow(MultiplyServicesShowPage, true, true);
        }
        
        /// <summary>
        /// Отображает список платежей для выбора на странице REST API
        /// </summary>
        /// <param name="backCommand">Действие при возврате с новой страницы REST API</param>
        public static void LoadMultipleServicesForRest(Action backCommand = null)
        {
            // The header text keys are mapped to the numbers of the chosen UIDs, as strings, for
            // the override text dictionary.
            var overrideUids = new Dictionary<string, string>
            {
                ["MultipleServicesShowGreenHeader"] = ((int)BaseUID.ChooseService).ToString(),
                ["MultipleServicesShowSubHeader"] = ((int)BaseUID.ChooseServiceApp).ToString()
            };
            var defaultBackCommand = backCommand ?? new Action(() => GoToPreviousPage(needCloseDialogWindow: true));
            LoadPage(MultiplyServicesShowPage, overrideUids: overrideUids);
            // The back action is set only when the loaded screen is the expected list page. If the
            // load did not produce it, nothing more is done.
            if (!(ScreenContent is MultiplyServicesShowClass multiplyServicesShowPage))
            {
                return;
            }
            
            if (defaultBackCommand != null)
            {
                multiplyServicesShowPage.BackButtonAction = defaultBackCommand;
            }
        }

        public static void LoadAddTemplatePage()
        {
            LoadPage(PersonalAreaPages.CreatePaymentTemplatePage);
        }

        /// <param name="goBackSkipVerify">Back to the validation page of the current service: the verification checks are not made again and the verification pages leave the history</param>
        public static void LoadValidationPage(bool clearContext = true, bool isBackProcess = false, bool goBackSkipVerify = false)
        {
            if (goBackSkipVerify)
            {
                // Pops the Verification entries at the top of the history, then reloads the
                // current item's validation page as a back load, or moves on to summary and
                // payment when there is none.
                RemovePageHistoryAreas("Verification");
                var pageName = ModuleContext.ClientServiceContext.GetValidationPage(ClientServiceManager.CurrentItem, out _);
                if (string.IsNullOrEmpty(pageName))
                {
                    LoadSummaryOrReceivePaymentPage();
                }
                else
                {
                    LoadPage(pageName, true, false, true);
                }
                return;
            }
            LoadValidationPage(ClientServiceManager.CurrentItem, clearContext, isBackProcess);
        }

        public static bool LoadFamilnyjPageIfContains(bool isBackProcess = false)
        {
            // The balance info page takes precedence when both variables are present. The result
            // tells the caller whether a page was loaded.
            if (ClientServiceManager.CurrentItem.HasVariable("familnyj_payment_amount"))
            {
                LoadPage("MultiplyServices/FamilnyjBalanceValidationInfo", isBackProcess, false, true);
                return true;
            }
            if(ClientServiceManager.CurrentItem.HasVariable("familnyj_message"))
            {
                LoadPage("MultiplyServices/FamilnyjValidationInfo", isBackProcess, false, true);
                return true;
            }

            return false;
        }

        public static void LoadValidationPage(IClientService variable, bool clearContext = true, bool isBackProcess = false)
        {
            var serviceClientContext = ModuleContext.ClientServiceContext;
            if (clearContext)
            {
                // Invalid services are removed before the validation page is chosen.
                serviceClientContext.RemoveInvalidServices();
            }


            // A required input or check caught by the validation variables opens its own page, and
            // the normal validation page is skipped.
            if (LoadPageFromValidationVariables(variable))
            {
                return;
            }

            var pageName = serviceClientContext.GetValidationPage(variable, out bool? needLoadPageBackst);
            if (string.IsNullOrEmpty(pageName))
            {
                LoadSummaryOrReceivePaymentPage();
            }
            else
            {
                // The context's own back-load choice wins over the caller's, when it gives one.
                LoadPage(pageName, needLoadPageBackst ?? isBackProcess, false, true);
            }
        }

        public static bool LoadPageFromValidationVariables(IClientService variable)
        {
            // The checks run in order and the first that applies wins. A true result means that
            // navigation or a dialog has already been started.
            if (!ClientServiceManager.IsVerified && variable.HasVariable("verification_required"))
            {
                // The action sets a flag on the service so that the validation page is loaded
                // later, not now.
                Action showValidationPage = () => { variable["NeedLoadValidationPage"] = true; };
                WindowCommands.ShowMessageBoxAndLoadStartVerificationPage.Execute(showValidationPage);
                return true;
            }

            if(TryLoadIbanTranfersPage(variable))
            {
                return true;
            }

            // The keyboard is not shown on the IBAN entry page. The required flag is removed so
            // the prompt appears once.
            if (variable.HasVariable("payer_inn_enter_required") && !variable.Variables.HasVariable("payer_inn")
                && CurrentPage != "BNK/IbanEnterPage")
            {
                CloseDialogWindow();
                KeyboardExtension.ShowPayerInnKeyboard();
                ModuleContext.ClientServiceContext.AllVariables.Remove("payer_inn_enter_required");
                return true;
            }

            if (variable.HasVariable("passport_enter_required") && !variable.HasVariable("internal_passport"))
            {
                CloseDialogWindow();
                LoadSharePassportPage();
                return true;
            }

            if (variable.HasVariable("client_identification_required") && !ModuleContext.ClientServiceContext.IsClientConfirmed)
            {
                LoadFinTelVerificationPage(needLoadBackPage: true);
                // The flag is removed after loading the identification page, and the service is
                // marked for identification with an exceeded limit.
                ModuleContext.ClientServiceContext.AllVariables.Remove("client_identification_required");
                variable["IdentificationOfClientWithAnExceededLimit"] = "1";
                return true;
            }

            if (variable.HasVariable("need_enter_full_name") && !variable.HasVariable("payer_first_name"))
            {
                LoadFullNameConfirmPage();
                return true;
            }

            if (CheckIfYouNeedConfirmRecipientFullName())
            {
                return true;
            }

            return false;
        }

        public static void LoadPaymentReceivePage()
        {
            // Nothing loads while verification is still required.
            if (ModuleContext.ClientServiceManager.CheckVerificationRequired())
                return;
            
            ModuleContext.ClientServiceContext.EnsureCorrectPaymentMethod();
            // The pay method is made consistent first, because it chooses the router that decides
            // the next page from the current one.
            RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod).LoadNextPage(CurrentPage);
        }

        /// <param name="writeHistory">The page left is pushed to the history (a forward load of the previous page)</param>
        /// <param name="backUppedVariables">The client services are put back as they were when the previous page was left</param>
        /// <param name="regularClose">False: the page is left by the program, not by the client, and the dialog shown stays open</param>
        public static void GoToPreviousPage(Action actionAfterLoad = null, bool needCloseDialogWindow = true, bool writeHistory = false,
            bool backUppedVariables = false, bool regularClose = true)
        {
            // With an empty history the default page is loaded. An entry with no page name loads
            // nothing.
            if (PageLoadingHistory.Any())
            {
                var pageName = PopPageFromHistory(out _);
                if (pageName != null)
                {
                    if (backUppedVariables)
                    {
                        RestoreBackUppedVariables(pageName);
                    }
                    // The second argument is !writeHistory, so by default this is a back load and
                    // the page being left is not pushed. The dialog is closed only when both
                    // needCloseDialogWindow and regularClose are true.
                    LoadPage(pageName, !writeHistory, false, true, null, actionAfterLoad, needCloseDialogWindow && regularClose);
                    return;
                }
            }
            else
            {
                LoadDefaultPage();
            }
        }
        
        public static void RemovePageHistoryAreas(string targetArea)
        {
            if (PageLoadingHistory.Any())
            {
                // Only consecutive entries at the top with the target area are popped. The first
                // entry with another area stops the walk.
                var _ = PeekPageFromHistory(out var area);
                while (PageLoadingHistory.Any() && area == targetArea)
                {
                    PopPageFromHistory(out _);
                    PeekPageFromHistory(out area);
                }
            }
        }

        public static void RemovePageHistoryAreas(IEnumerable<string> targetsArea)
        {
            if (PageLoadingHistory.Any())
            {
                var _ = PeekPageFromHistory(out var area);
                while (PageLoadingHistory.Any() && targetsArea.Contains(area))
                {
                    PopPageFromHistory(out _);
                    PeekPageFromHistory(out area);
                }
            }
        }

        /// <summary>
        /// Gives the page name of the first entry in the history's enumeration order whose area
        /// differs. When there is none it is null, because the default pair has a null value.
        /// </summary>
        public static string GetLastPageHistoryWithSkipAreas(string targetArea) =>
            PageLoadingHistory?.FirstOrDefault(x => x.Key != targetArea).Value;

        /// <summary>
        /// Pops only matching entries at the top of the stack. A matching entry lower down stays.
        /// </summary>
        public static void RemovePageFromHistory(string pageName)
        {
            if (PageLoadingHistory.Any())
            {
                var historyPageName = PeekPageFromHistory(out _);
                while (PageLoadingHistory.Any() && historyPageName == pageName)
                {
                    PopPageFromHistory(out _);
                    historyPageName = PeekPageFromHistory(out _);
                }
            }
        }
        public static void GoToPreviousPageSkipVerification()
        {
            if (PageLoadingHistory.Any())
            {
                var pageName = PopPageFromHistory(out var area);
                // Skips Verification entries, entries for the current page, and the payment method
                // choice when a card reader value is already present. An empty history returns a
                // null page name with a null area, which ends the loop without loading anything.
                while (area == "Verification" ||
                       pageName == CurrentPage || (!string.IsNullOrEmpty(ModuleContext.ClientServiceContext.UserVariables["card_reader_value"] as string) && pageName == ChoosePaymentMethodPage))
                {
                    pageName = PopPageFromHistory(out area);
                }

                if (pageName != null)
                {
                    LoadPage(pageName, true, false, true);
                    return;
                }
            }
            else
            {
                LoadDefaultPage();
            }
        }


        public static void GoToStartServicePageSkipVerification(IClientService service)
        {
            if (PageLoadingHistory.Any())
            {
                var pageName = PopPageFromHistory(out var area);
                // Also skips entries whose area equals the service's entry page. After the walk,
                // the service's entry page is loaded as a back load, not the page found.
                while (area == "Verification" ||
                       pageName == CurrentPage ||
                       (!string.IsNullOrEmpty(ModuleContext.ClientServiceContext.UserVariables["card_reader_value"] as string) && pageName == ChoosePaymentMethodPage) ||
                       area == service.EntryPage)
                {
                    pageName = PopPageFromHistory(out area);
                }

                if (pageName != null)
                {
                    LoadPage(service.EntryPage, true, false, true);
                }
            }
        }

        public static void ClearPageHistory()
        {
            PageLoadingHistory?.Clear();
        }

        private static void RestartSoftware()
        {
            Application.Current.Shutdown(1);
        }

        public static void OpenButtonView(ButtonInfo buttonInfo)
        {
            // On the multiple services, template or payments list screens, the button goes to the
            // multiple services context. Types 1, 2 and 7 switch on its button view, and type 6
            // opens the emitent search.
            if (ScreenContent is MultiplyServicesPage ||
                ScreenContent is CreatePaymentTemplatePage ||
                ScreenContent is PaymentsList)
            {
                MultipleServicesContext.ButtonId = buttonInfo.ID;
                switch (buttonInfo.TypeID)
                {
                    case 1:
                        MultipleServicesContext.IsButtonView = true;
                        break;
                    case 2:
                        MultipleServicesContext.IsButtonView = true;
                        break;
                    case 3:
                        break;
                    case 4:
                        break;
                    case 5:
                        break;
                    case 6:
                        LoadPage("Emitet/EmitetSearch");
                        break;
                    case 7:
                        MultipleServicesContext.IsButtonView = true;
                        break;
                }
            }
            else
            {
                // On other screens the button becomes the current button of the services context.
                ServicesContext.ButtonId = buttonInfo.ID;
                ServicesContext.SetCurrentButton(buttonInfo);
                switch (buttonInfo.TypeID)
                {
                    case 1:
                        break;
                    case 2:
                        break;
                    case 3:
                        // Type 3 loads the client bank login, makes it the current item's entry
                        // page and sets the service of the first service bound to the button.
                        LoadPage("ClientBank/Login");
                        ClientServiceManager.CurrentItem.EntryPage = "ClientBank/Login";
                        var serviceInfo =
                            DBContext.ServiceManager.GetServicesForButton(buttonInfo.ID).FirstOrDefault();
                        if (serviceInfo != null)
                        {
                            ClientServiceManager.CurrentItem.Service =
                                DBContext.ServiceManager.GetServiceInfo(serviceInfo.Service.ServiceID);
                        }
                        break;
                    case 4:
                        break;
                    case 5:
                        break;
                    case 6:
                        LoadPage("Emitet/EmitetSearch");
                        break;
                    default:
                        break;
                }
            }
        }

        public static void OpenButtonViewWithGoToServices(ButtonInfo buttonInfo)
        {
            // Goes to the services page first unless one of these three screens is shown, so the
            // button is then opened in the services context.
            if (!(ScreenContent is MultiplyServicesPage) &&
                !(ScreenContent is CreatePaymentTemplatePage) &&
                !(ScreenContent is Xaml.Services))
            {
                LoadServicesPage();
            }

            OpenButtonView(buttonInfo);
        }
}
}
