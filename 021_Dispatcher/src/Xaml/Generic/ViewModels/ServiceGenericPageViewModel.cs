/*
 * Runs a generic service page by turning each server round-trip into a blocking call: fetching
 * fields, fetching live list values and validating entered fields. Each call resets a shared
 * AutoResetEvent, starts validation through RequisitesValidator, and waits up to 40 seconds for
 * InvokedValidationFinished to set the event. Results are then read from PageVM.Variables. When
 * validation fails and verification or date-of-birth entry is needed, the last fields response
 * with its completed inputs is saved in global variables. Initialize later rebuilds the inputs
 * from it and continues through NextCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Dispatcher.Controls;
using Dispatcher.Extensions;
using Dispatcher.Helpers;
using Dispatcher.Xaml.Generic.Data;
using Dispatcher.Xaml.Generic.Data.Inputs;
using Interfaces.ClientService.Data;
using Interfaces.Device.Dispenser;
using Interfaces.UI.Interfaces;
using Newtonsoft.Json;
using PaymentModules;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using Garvifen.BusinessObjects.GenericPageProperties.Responses;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;
using Utilities.ExtensionHelpers;
using Utilities;

namespace Dispatcher.Xaml.Generic.ViewModels
{
    internal class ServiceGenericPageViewModel : GenericPageViewModel<ValidationResponseData>, IValidationInvoker
    {
        /// <summary>
        /// Null when the module has no payments receiver, so every use goes through a null check.
        /// </summary>
        private static IDispenserManager Dispenser => Context.ModuleContext.PaymentsReceiver?.Dispenser;
        #region Поле флажка окончания валидации

        /// <summary>
        /// Starts unset and is reset before each request. Because it auto-resets, one Set releases
        /// one waiting call, and a Set that arrives after a timeout is cleared by the next Reset.
        /// </summary>
        readonly AutoResetEvent _validationFinishedEvent = new AutoResetEvent(false);

        #endregion

        public override void Initialize()
        {
            //надо перевіряти це тут, так як PageViewModel очищується перез реінітом
            var responseData = PageVM.ClientServiceManager.GlobalVariables.ValueFor<ValidationResponseData>("LastValidationResponseData");
            // Saved data is present only when InvokedValidationFinished stored it after a failed
            // validation that needed verification or date-of-birth entry.
            if (responseData != null)
            {
                CreateInputFields(responseData);
                // Removed before NextCommand runs, so a later re-initialization takes the normal
                // base path instead of replaying the same data.
                PageVM.ClientServiceManager.GlobalVariables.RemoveVariable("LastValidationResponseData");
                NextCommand.Execute(null);
            }
            else
            {
                base.Initialize();
            }
        }
        /// <summary>
        /// Set only by SendGetFieldsRequest. It stays unchanged when the default validation page is
        /// forced, and becomes null after a timeout.
        /// </summary>
        private ValidationResponseData _lastResponce;

        #region InvokedValidationFinished

        public bool IsInvoker(string requestType)
        {
            // True only for request types listed in ValidationRequestTypes.Types; other
            // validations are not routed here.
            return ValidationRequestTypes.Types.Contains(requestType);
        }

        public void InvokedValidationFinished(string requestType, bool validationFailed = false)
        {
            // Stored before Set so the thread released from WaitOne already sees the outcome.
            _validationFailed = validationFailed;
            _validationFinishedEvent.Set();
            // Both failure branches can run for one call. Each saves the response again from the
            // current inputs and registers its own follow-up action.
            if (validationFailed && PageVM.Variables.HasVariable("verification_required"))
            {
                SetLastValidationResponseData();
                // The action logs completion and then removes itself from the global variables, so
                // it runs at most once.
                PageVM.ClientServiceManager.GlobalVariables.SetValue("AfterVerifictionValidateAction", (Action)(() =>
                {
                    PageVM.Logger.Info($"Завершено верифікацію з GenericPage.");
                    PageVM.ClientServiceManager.GlobalVariables.RemoveVariable("AfterVerifictionValidateAction");
                }));
            }

            if (validationFailed)
            {
                if (PageVM.Variables.HasVariable("date_of_birth_enter_required") || PageVM.Variables.HasVariable("date_of_birth_recipient_enter_required"))
                {
                    SetLastValidationResponseData();
                    PageVM.ClientServiceManager.GlobalVariables.SetValue("AfterDateOfBirthEnterAction", (Action)(() =>
                    {
                        // After the date of birth is entered, the user is returned to the previous
                        // page, which re-initializes and picks up the saved response.
                        UIDispatcher.GoToPreviousPage();
                    }));
                }
            }
        }

        private void SetLastValidationResponseData()
        {
            var repsonseData = _lastResponce;
            if (repsonseData != null)
            {
                // Only completed inputs are kept, and the Properties of the stored response object
                // are replaced in place. Nothing is saved when no fields response exists.
                repsonseData.Properties = Inputs
                    .Where(i => i.IsComplete)
                    .Select(AutoMapper.Mapper.Map<BaseInput, Property>)
                    .ToList();
                PageVM.ClientServiceManager.GlobalVariables.SetValue("LastValidationResponseData", repsonseData);
            }
        }

        #endregion

        #region Переопределения базового класса

        protected override bool IsPageRefreshNeeded(ValidationResponseData responseData)
        {
            // The flag is consumed: "true" makes this return true and rewrites the value to
            // "false", so one server flag causes one refresh.
            var isInitPageRefreshNeeded = responseData.Variables.HasVariable("generic_refresh_page") &&
                                    responseData.Variables["generic_refresh_page"].ToBoolean();
            if (isInitPageRefreshNeeded)
            {
                responseData.Variables["generic_refresh_page"] = "false";
            }
          
            return isInitPageRefreshNeeded;
        }

        protected override bool IsHideHeaderNeeded(ValidationResponseData responseData)
        {
            // Needs the variable both to be present and to convert to true; a missing variable
            // means the header stays.
            return responseData.Variables.HasVariable("hide_header") &&
                      responseData.Variables["hide_header"].ToBoolean();
        }

        protected override void PrepareServiceList(ValidationResponseData responseData)
        {
            base.PrepareServiceList(responseData);

            var variables = responseData.Variables.Variables;

            if (variables.TryGetVariable<string>("service_list", out var serviceList))
            {
                try
                {
                    // A non-empty item list turns on service-list logic with the context flag "1".
                    // An empty or null list clears the flag and the items. A deserialization error
                    // is only logged and leaves the previous list in place.
                    var serviceItems = JsonConvert.DeserializeObject<GenericServiceItems>(serviceList);
                    if (serviceItems?.Items?.Any() == true)
                    {
                        GenericServiceItems = serviceItems;
                        ServiceItems = new BindingList<GenericServiceItem>(serviceItems.Items);
                        PageVM.Variables["is_service_list_logic", VariableType.Context] = "1";
                    }
                    else
                    {
                        GenericServiceItems = null;
                        PageVM.Variables["is_service_list_logic", VariableType.Context] = null;
                        ServiceItems.Clear();
                    }
                }
                catch (Exception e)
                {
                    PageVM.Logger.Error($"Помилка при обробці ServiceList. {e.Message}", e);
                }
            }
            else
            {
                ServiceItems.Clear();
                GenericServiceItems = null;
            }

            // Only the presence of the variable counts; its value is ignored.
            IsDynamicServiceList = variables.TryGetVariable<string>("is_dynamic_service_list", out _);
        }

        protected override ValidationResponseData SendGetFieldsRequest()
        {
            //Валидация
            _validationFinishedEvent.Reset();
            RequisitesValidator.BeginValidate(new ValidationParam("generic_retrieve_properties") { ShowValidationScreen = true });

            // Null on timeout; otherwise the current page variables are mapped into a response.
            var result = _validationFinishedEvent.WaitOne(TimeSpan.FromSeconds(40))//для того чтобы знать пока он не получит все поля
                ? AutoMapper.Mapper.Map<IServiceVariableProxy, ValidationResponseData>(PageVM.Variables)
                : null;
            // The default validation page replaces this page, and the early return skips updating
            // _lastResponce.
            if (result?.Variables?.Variables?.HasVariable("force_use_def_validation_page") == true)
            {
                UIDispatcher.LoadValidationPage(false, false);
                return null;
            }

            _lastResponce = result;
            return result;
        }

        protected override RetrieveLiveValuesResponse SendGetLiveFieldsRequest(ICollection<Property> properties, string key, string filter)
        {
            // Properties, key and filter must all be written before validation starts, since the
            // server request reads them from the page variables.
            SetProps(properties);
            PageVM.Variables["generic_list_key", VariableType.Local] = key;
            PageVM.Variables["generic_list_filter", VariableType.Local] = filter;
            //Валидация
            _validationFinishedEvent.Reset();
            RequisitesValidator.BeginValidate(new ValidationParam("generic_retrieve_live_values") { ShowValidationScreen = true });
            if (!_validationFinishedEvent.WaitOne(TimeSpan.FromSeconds(40)))//для того чтобы знать пока он не получит все поля
            {
                return null;
            }

            // The answer arrives as JSON in generic_live_values; null is returned on timeout
            // before this point is reached.
            return PageVM.Variables.JsonValueFor<RetrieveLiveValuesResponse>("generic_live_values");
        }

        private void SetProps(IEnumerable<Property> properties)
        {
            // A missing validate_and_payment_keys variable gives an empty list, so only the fixed
            // key set is used.
            var validateAndPaymentParamTypes = (PageVM.Variables["validate_and_payment_keys"]?.ToString()?.GetList() ?? new List<string>());

            foreach (var property in properties)
            {
                var variableType = GetVariableType(property.Key, validateAndPaymentParamTypes);
                PageVM.Variables[property.Key, variableType] = property.SerializeValue();
            }
        }
        private VariableType GetVariableType(string key, List<string> validateAndPaymentParamTypes)
        {
            // A key in either the fixed set or the server-supplied list is stored as
            // ValidateAndPaymentParam; every other key is stored as Local.
            return ValidationDataKey.ValidateAndPaymentTypeKeys.Contains(key)  || validateAndPaymentParamTypes.Contains(key) 
                ? VariableType.ValidateAndPaymentParam : VariableType.Local;
        }

        protected override ValidationResponseData ValidateFields(IEnumerable<Property> properties)
        {
            var orderInputs = Inputs.OfType<OrdersInput>().ToList();
            if (orderInputs.Any())
            {
                // A missing total counts as zero: totals of 150, none and 50 give a fixed price of
                // 200.
                PageVM.ClientServiceManager.CurrentItem.SetFixedPrice(orderInputs.Sum(x => x.TotalSumToPay ?? 0));
            }
            SetProps(properties);

            // If the dispenser requires a card barcode and reading it fails, a message box is
            // shown and no validation request is sent.
            if (Dispenser?.ReadCardBarcodeRequired ?? false)
            {
                if (!Dispenser.ReadCardBarcode())
                {
                    UIDispatcher.ShowTextMessageBox(1912, 30);
                    return null;
                }
            }

            _validationFinishedEvent.Reset();
            RequisitesValidator.BeginValidate(new ValidationParam("generic_properties_validation") { ShowValidationScreen = true });
            if (!_validationFinishedEvent.WaitOne(TimeSpan.FromSeconds(40)))//для того чтобы знать пока он не получит все поля
            {
                return null;
            }

            // Reached only when the finish event was set within the timeout.
            return AutoMapper.Mapper.Map<IServiceVariableProxy, ValidationResponseData>(PageVM.Variables);
        }

        protected override void LoadNextPage(ValidationResponseData validationResponse)
        {
            // Checks run in priority order: a ticket goes to the ticket summary, a forced default
            // page comes next, and otherwise the item is marked valid.
            if (validationResponse.Variables.HasVariable(ValidationDataKey.Ticket))
            {
                UIDispatcher.LoadPage("Ticket/TicketSummary", new PrintTicketsModel
                {
                    MainPayId = PageVM.ClientServiceManager.CurrentItem.GetMainPayId(),
                    IsDuplicate = false,
                    Tickets = new List<Ticket>
                        {new Ticket
                            {
                                // The ticket id comes from the current item's pay id, and its
                                // content comes from the ticket variable.
                                Id =  Context.ModuleContext.ClientServiceManager.CurrentItem.GetPayId(),
                                Content = PageVM.Variables[ValidationDataKey.Ticket].ToString()
                            }
                        }
                });
            }
            else if (validationResponse.Variables.HasVariable("force_use_def_validation_page"))
            {
                UIDispatcher.LoadValidationPage(false,false);
            }
            else
            {
                PageVM.ClientServiceManager.CurrentItem.IsValid = true;
                UIDispatcher.LoadSummaryOrReceivePaymentPage();
            }
        }

        /// <summary>
        /// Returns true only when it has shown the keyboard itself. That happens for a choice-list
        /// input on a dynamic service list, which gets the generic items and
        /// OnGenericServiceSelected as its callback. On false the caller handles the input
        /// normally.
        /// </summary>
        public bool OverrideShowInput(IBaseInput input)
        {
            if (input == null)
            {
                return false;
            }
            else if (IsDynamicServiceList && input?.InputType == KeyboardType.ChoiceList)
            {
                input?.ShowKeyboard(null, null,null, null,
                    OnGenericServiceSelected, GenericServiceItems);
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
