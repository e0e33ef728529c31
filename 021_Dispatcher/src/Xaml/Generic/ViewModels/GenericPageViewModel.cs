/*
 * Builds and drives a data-entry page from a list of properties, then submits the completed inputs
 * for validation. The field list comes from a "generic_template" JSON stored in the service
 * parameters, or else from a background request that a subclass implements. Either way it is
 * mapped into input view models on the UI thread. Next sends the completed inputs to a background
 * validation call. Its result rebuilds the same page, shows a QR info popup, or hands off to the
 * subclass to load the next page. A QR property starts a 10-second timer that repeats that
 * validation. Live-value inputs fetch their item lists in the background and open a selection
 * popup. The shared state (Inputs, the QR timer and the popup and pre-info flags) is reset each
 * time CreateInputFields rebuilds the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using static Dispatcher.Context.ModuleContext;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Inputs;
using Dispatcher.Extensions;
using Dispatcher.Helpers;
using Dispatcher.Xaml.Generic.Data;
using Dispatcher.Xaml.Generic.Data.Inputs;
using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Dispatcher.Xaml.Generic.ViewModels
{
    /// <summary>
    /// Subclasses supply the three service calls (fields, live values, validation), the refresh and
    /// header decisions, and next-page navigation. T is the response type; each response exposes
    /// the Properties that become inputs.
    /// </summary>
    internal abstract class GenericPageViewModel<T> : PageVM, IInitializableModel, IUninitializableModel, IDisposable where T : IResponseData, new()
    {
        /// <summary>
        /// True when every current input reports IsComplete. Together with IsAgreed it gates
        /// NextCommand.
        /// </summary>
        private bool _inputCompleted;

        private bool _isAgreed;

        private bool _hideHeader;

        /// <summary>
        /// Set when TrySetPhoneNumber prefilled the phone input. It blocks auto-proceed in
        /// OnInputsOnListChanged, so a prefilled value does not submit a single-input page on its
        /// own.
        /// </summary>
        private bool _autoSetPerformed;

        private BindingList<BaseInput> _inputs;

        private BindingList<GenericServiceItem> _serviceItems;

        /// <summary>
        /// Enables the add-service command, forces a numeric keyboard on a lone simple input, and
        /// turns off auto-proceed.
        /// </summary>
        private bool _isDynamicServiceList;

        /// <summary>
        /// Repeats validation of the QR property every 10 seconds. It is disposed before each
        /// rebuild, Next, Back and next-page load.
        /// </summary>
        private Timer _qrTimer;

        /// <summary>
        /// Marked volatile because it is read inside a UI-thread continuation after background
        /// work. When it is set, a validation result is discarded.
        /// </summary>
        protected volatile bool _validationFailed;

        /// <summary>
        /// Stops a second QR info box from opening while one is up. It is reset in that box's timer
        /// action.
        /// </summary>
        private bool _popupShowed;

        /// <summary>
        /// Compared with the response's LoadNextVerificationPage in HasNextQrVerificationPage.
        /// </summary>
        public virtual string VerificationMethodName => null;

        public event EventHandler InputsChanged;

        public event EventHandler ServiceItemsChanged;

        /// <summary>
        /// On the first build the pre-info screen is shown instead of the QR message, and
        /// OnPageControlsUpdated returns early. It is cleared after that first build.
        /// </summary>
        private bool _showPreInfo = true;

        protected GenericPageViewModel()
        {
            // Starts as true, so Next depends only on input completeness unless something clears
            // it.
            IsAgreed = true;

            BackCommand = new RelayCommand(ExecuteBackCommand);

            // CreateInputFields calls CommandManager.InvalidateRequerySuggested after updating
            // InputCompleted, so bound controls re-query this predicate.
            NextCommand = new RelayCommand(
                ExecuteNextCommand, o => InputCompleted && IsAgreed);

            LoadAddGenericServiceCommand = new RelayCommand(
               ExecuteLoadAddGenericServiceCommand, o => IsDynamicServiceList);

            ShowSelectPopupCommand = new RelayCommand(
                o =>
                {
                    // A parameter that is not an ISelectValue becomes null, and ShowSelectItemPage
                    // then throws ArgumentNullException on the UI thread.
                    ShowSelectItemPage(o as ISelectValue);
                });

            // Empty lists from the start let bindings and the ListChanged unsubscribe in
            // CreateInputFields work before the first build.
            Inputs = new BindingList<BaseInput>();

            ServiceItems = new BindingList<GenericServiceItem>();
        }

        public RelayCommand ShowSelectPopupCommand { get; }

        public RelayCommand NextCommand { get; }

        public RelayCommand BackCommand { get; }

        public RelayCommand LoadAddGenericServiceCommand { get; }

        private bool InputCompleted
        {
            get { return _inputCompleted; }
            set
            {
                if (_inputCompleted != value)
                {
                    _inputCompleted = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Replaced as a whole by CreateInputFields, never edited in place here. InputsChanged
        /// fires after the property notification.
        /// </summary>
        public BindingList<BaseInput> Inputs
        {
            get { return _inputs; }
            private set
            {
                if (_inputs != value)
                {
                    _inputs = value;
                    NotifyPropertyChanged();

                    InputsChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public BindingList<GenericServiceItem> ServiceItems
        {
            get { return _serviceItems; }
            set
            {
                if (_serviceItems != value)
                {
                    _serviceItems = value;
                    NotifyPropertyChanged();

                    ServiceItemsChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Supplies masks, labels and the variable key for the add-service flow. It is read by
        /// ExecuteLoadAddGenericServiceCommand and OnGenericServiceSelected.
        /// </summary>
        public GenericServiceItems GenericServiceItems
        {
            get; protected set;
        }

        public bool IsAgreed
        {
            get { return _isAgreed; }
            set
            {
                if (_isAgreed != value)
                {
                    _isAgreed = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsDynamicServiceList
        {
            get { return _isDynamicServiceList; }
            set
            {
                if (_isDynamicServiceList != value)
                {
                    _isDynamicServiceList = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The getter returns the negation of the stored flag, so setting true makes HideHeader
        /// read false. The setter notifies even when the value is unchanged.
        /// </summary>
        public bool HideHeader
        {
            get { return !_hideHeader; }
            protected set
            {
                _hideHeader = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Entry point for building the page; it starts the template-or-request path.
        /// </summary>
        public virtual void Initialize()
        {
            SendGetFieldsRequestInner();
        }

        /// <summary>
        /// PrepareServiceList runs first so a subclass can fill its service list before the inputs
        /// are mapped.
        /// </summary>
        public void CreateInputFields(T responseData)
        {
            PrepareServiceList(responseData);
            CreateInputFields(responseData.Properties, IsHideHeaderNeeded(responseData));
        }

        protected virtual void PrepareServiceList(T responseData)
        {

        }

        protected virtual void CloseDialogWindow()
        {
            UIDispatcher.CloseDialogWindow();
        }

        protected virtual void ShowWaitWindow()
        {
            UIDispatcher.ShowWaitWindow(2260);
        }

        /// <summary>
        /// When true, a validation response rebuilds the current page instead of navigating away.
        /// </summary>
        protected abstract bool IsPageRefreshNeeded(T responseData);

        protected abstract bool IsHideHeaderNeeded(T responseData);

        /// <summary>
        /// Called on a background task from SendGetFieldsRequestInner.
        /// </summary>
        protected abstract T SendGetFieldsRequest();

        /// <summary>
        /// Runs on the background continuation, before the result is marshalled to the UI thread.
        /// </summary>
        protected virtual void PrepareInputsData(T responseData)
        {

        }

        protected abstract Garvifen.BusinessObjects.GenericPageProperties.Responses.RetrieveLiveValuesResponse SendGetLiveFieldsRequest(ICollection<Property> properties, string key, string filter);

        /// <summary>
        /// Called on a background task. It receives only the properties of completed inputs, or the
        /// single QR property when the timer fires.
        /// </summary>
        protected abstract T ValidateFields(IEnumerable<Property> properties);

        /// <summary>
        /// Called on the UI thread after the QR timer is disposed.
        /// </summary>
        protected abstract void LoadNextPage(T data);

        private void SendGetFieldsRequestInner()
        {
            ShowWaitWindow();

            // Captured by the lambda, written by the background task and read in the continuation
            // once the task has finished.
            T responseData = default(T);

            GenericPageViewModel<T> context = this;

            // The template is looked up by the current item's ServiceId. A non-empty value
            // bypasses the service request entirely.
            var pageMetadata = ClientServiceContext.ServiceParametersProvider.GetValue<string>(ClientServiceManager.CurrentItem.ServiceId, "generic_template");
            // если в параметрах сервиса есть шаблон generic_template, страница строится без запроса к сервису
            if (!string.IsNullOrEmpty(pageMetadata))
            {
                try
                {
                    var metadata = JsonConvert.DeserializeObject<GenericTemplate>(pageMetadata);
                    if (metadata != null)
                    {
                        // The template path skips PrepareServiceList and PrepareInputsData. A JSON
                        // error is only logged and no inputs are built.
                        Utilities.Run.OnUiThread(this, () => CreateInputFields(metadata.Properties, HideHeader));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }

                return;
            }

            // The continuation runs whether the request succeeded or faulted.
            Utilities.Run.OnBackgroundTask(
                () => responseData = SendGetFieldsRequest())
                .ContinueWith(o =>
                {
                    // A faulted request is logged and the wait window is closed.
                    if (o.IsFaulted)
                    {
                        foreach (Exception exception in o.Exception.InnerExceptions)
                        {
                            Logger.Error("Помилка у фоні", exception);
                        }

                        Utilities.Run.OnUiThread(context, () => CloseDialogWindow());

                        return;
                    }

                    // A null response builds nothing and does nothing else here.
                    if (responseData == null)
                    {
                        return;
                    }

                    PrepareInputsData(responseData);

                    Utilities.Run.OnUiThread(context, () => CreateInputFields(responseData));
                });
        }

        /// <summary>
        /// Unlike field and validation requests, a fault here is not logged. Only a non-null
        /// response continues.
        /// </summary>
        private void SendGetLiveFieldsRequestInner(ICollection<Property> properties, string key, string filter)
        {
            Garvifen.BusinessObjects.GenericPageProperties.Responses.RetrieveLiveValuesResponse responseData = null;

            GenericPageViewModel<T> context = this;

            Utilities.Run.OnBackgroundTask(
                () => responseData = SendGetLiveFieldsRequest(properties, key, filter))
                .ContinueWith(o =>
                {
                    if (responseData == null)
                    {
                        return;
                    }

                    Utilities.Run.OnUiThread(context, () => SelectReceivedLiveValues(responseData));
                });
        }

        /// <summary>
        /// Called both from Next on the UI thread and from the QR timer on a thread-pool thread.
        /// All result handling happens on the UI thread.
        /// </summary>
        private void ValidateFieldsInner(ICollection<Property> properties)
        {
            T responseData = default(T);

            GenericPageViewModel<T> context = this;

            Utilities.Run.OnBackgroundTask(
                () => responseData = ValidateFields(properties))
                .ContinueWith(o =>
                {
                    if (o.IsFaulted)
                    {
                        foreach (Exception exception in o.Exception.InnerExceptions)
                        {
                            Logger.Error("Помилка у фоні", exception);
                        }

                        Utilities.Run.OnUiThread(context, () => CloseDialogWindow());

                        return;
                    }

                    Utilities.Run.OnUiThread(context, () =>
                    {
                        // Runs before the result checks, so the additional-service variables are
                        // consumed whatever the outcome.
                        ClearParams();

                        if (responseData == null || _validationFailed)
                        {
                            return;
                        }

                        if (IsPageRefreshNeeded(responseData))
                        {
                            CreateInputFields(responseData);

                            return;
                        }

                        // A lone QR property with no follow-up QR page keeps the user on this page
                        // and only shows its message. The timer is not disposed on this path, so
                        // polling continues.
                        if (responseData.Properties.Count() == 1)
                        {
                            Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty qrProperty = responseData.Properties.Single() as Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty;

                            if (qrProperty != null && !HasNextQrVerificationPage(responseData))
                            {
                                ProcessQrInfoMessage(qrProperty);
                                return;
                            }
                        }

                        _qrTimer?.Dispose();
                        LoadNextPage(responseData);
                    });
                });
        }

        /// <summary>
        /// Shows the QR property's info message at most once at a time. An empty message, or a box
        /// already open, only clears the message properties.
        /// </summary>
        private void ProcessQrInfoMessage(Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty qrProperty)
        {
            if (string.IsNullOrEmpty(qrProperty?.InfoMessage) || _popupShowed)
            {
                qrProperty?.ClearInfoMessageProperties();
                return;
            }

            _popupShowed = true;

            // The flags are copied into locals before the box is shown, because
            // ClearInfoMessageProperties runs right after; the timer action then uses the values
            // from the moment of display.
            var closeDialogWindowClose = qrProperty?.CloseDialogWindowClose ?? false;
            var goToMainMenuAfterClose = qrProperty?.GoToMainMenuAfterClose ?? false;

            UIDispatcher.ShowInfoMessageBoxWithTryTranslate(
                qrProperty.InfoMessage,
                30,
                needExitBehavior: true,
                isErrorMessage: qrProperty.IsErrorInfoMessage.GetValueOrDefault(),
                terminateDialogsAndFromTheBeginning: false,
                onTimerAction: () =>
                {
                    if (closeDialogWindowClose)
                    {
                        UIDispatcher.CloseDialogWindow();
                    }
                    if (goToMainMenuAfterClose)
                    {
                        UIDispatcher.LoadDefaultPage();
                    }

                    _popupShowed = false;
                });

            qrProperty.ClearInfoMessageProperties();
        }

        /// <summary>
        /// Returns true only for a VerificationGenericPageViewModel whose response names a next
        /// page listed in VerificationQrPages. That page must differ from VerificationMethodName or
        /// equal the one literal compared here. Example: current "A" with next "B" in the list
        /// gives true; "A" and "A" gives false.
        /// </summary>
        private bool HasNextQrVerificationPage(T responseData)
        {
            if (responseData != null && this is VerificationGenericPageViewModel)
            {
                string loadNextVerificationPage = (responseData as VerificationResponseData)?.LoadNextVerificationPage;

                if (!string.IsNullOrEmpty(loadNextVerificationPage))
                {
                    if (VerificationMethodName != loadNextVerificationPage || loadNextVerificationPage == "DiiaQrInTwoStep")
                    {
                        if (ValidationDataKey.VerificationMethodName.VerificationQrPages.Contains(loadNextVerificationPage))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Opens the entry for a page with exactly one input that has no value, after the first
        /// build. It is queued at Loaded priority so it runs after layout.
        /// </summary>
        private void OnPageControlsUpdated()
        {
            if (Inputs.Count != 1 || _showPreInfo)
            {
                // этот код исполняется только в том случае, когда вернулся 1 input на странице
                return;
            }

            BaseInput input = Inputs.Single();

            if (input.HasValue)
            {
                return;
            }

            Utilities.Run.OnUiThread(this, () =>
            {
                input.ShowInput = true;
            }, System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Finds the input named by OwnerKey. An unknown key throws
        /// ValidationResponseKeyMismatchException listing all current keys; a match that is not an
        /// ILiveValue throws PropertyConfigurationException.
        /// </summary>
        private void SelectReceivedLiveValues(Garvifen.BusinessObjects.GenericPageProperties.Responses.RetrieveLiveValuesResponse responseValues)
        {
            BaseInput input = Inputs.FirstOrDefault(i => i.Key == responseValues.OwnerKey);

            if (input == null)
            {
                throw new ValidationResponseKeyMismatchException(responseValues.OwnerKey, Inputs.Select(i => i.Key).ToArray());
            }

            ILiveValue selectInput = input as ILiveValue;

            if (selectInput == null)
            {
                throw new PropertyConfigurationException(input.Key, input.GetType());
            }

            // The fetched values replace the input's list before the popup opens on them.
            selectInput.ItemsList = responseValues.Values;

            ShowSelectItemPage(selectInput);
        }

        /// <summary>
        /// Rebuilds the whole page from properties. This method is the reset point for the timer,
        /// the auto-set flag and the ListChanged subscription.
        /// </summary>
        private void CreateInputFields(IEnumerable<Property> properties, bool hideHeader = false)
        {
            _autoSetPerformed = false;
            _qrTimer?.Dispose();

            IEnumerable<Property> list = properties;

            if (Inputs != null)
            {
                // Detaches from the old list so its handler stops firing for inputs that are no
                // longer shown.
                Inputs.ListChanged -= OnInputsOnListChanged;
            }

            HideHeader = hideHeader;

            // AutoMapper turns each Property into its matching BaseInput subtype.
            var propertyInputs = AutoMapper.Mapper.Map<List<BaseInput>>(list);

            // Set default phone number
            _autoSetPerformed = TrySetPhoneNumber(propertyInputs);

            // The pattern match yields null for non-simple inputs, so the keyboard is changed only
            // when the lone input is a SimpleInput.
            if (propertyInputs.Count == 1 && IsDynamicServiceList &&
                (propertyInputs.FirstOrDefault() as SimpleInput) is var simpleInput && simpleInput != null)
            {
                simpleInput.KeyboardType = KeyboardType.Numeric;
            }

            Inputs = new BindingList<BaseInput>(propertyInputs);
            // Attached after the list is built, so the mapping and phone prefill raise no change
            // events.
            Inputs.ListChanged += OnInputsOnListChanged;

            // Set watcher for QR
            WatchQr(list.FirstOrDefault(p => p is Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty) as Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty);

            WatchKeyValues(Inputs.OfType<ILiveValue>());

            InputCompleted = Inputs.All(i => i.IsComplete);

            CommandManager.InvalidateRequerySuggested();

            // If there is a select input, its popup opens at once. Otherwise the single-input
            // check runs and the dialog window is closed.
            SelectInput input = Inputs.FirstOrDefault(i => i is SelectInput) as SelectInput;

            if (input != null)
            {
                ShowSelectItemPage(input);
            }
            else
            {
                OnPageControlsUpdated();
                CloseDialogWindow();
            }

            // The first build shows the pre-info screen. Later builds show the first QR property's
            // info message, if any.
            if (_showPreInfo)
            {
                UIDispatcher.ScreenPage.ShowPreinfo();
                _showPreInfo = false;
            }
            else
            {
                ProcessQrInfoMessage(list.FirstOrDefault(p => p is Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty) as Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty);
            }
        }

        private void WatchQr(Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty qrProperty)
        {
            if (qrProperty == null)
            {
                return;
            }

            // First fires after 10 seconds, then every 10 seconds, on a thread-pool thread,
            // passing the property as state.
            _qrTimer = new Timer(Callback, qrProperty, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Validates the QR property alone. A response that reports a next page leads to
        /// LoadNextPage as usual.
        /// </summary>
        private void Callback(object state)
        {
            var qrProperty = state as Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty;

            if (qrProperty == null)
            {
                return;
            }

            ValidateFieldsInner(new List<Property>
            {
                qrProperty
            });
        }

        /// <summary>
        /// Fills an empty "PhoneNumber" simple input from the first client service that has a
        /// non-null tel_number, falling back to fin_tel_number. Only digits are kept; for example,
        /// "+1 (234) 567" becomes "1234567". It returns true only when a value was written.
        /// </summary>
        private static bool TrySetPhoneNumber(List<BaseInput> inputs)
        {
            SimpleInput phoneInput = inputs.FirstOrDefault(p => p.Key == "PhoneNumber") as SimpleInput;

            if (phoneInput == null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(phoneInput.Value))
            {
                return false;
            }

            Interfaces.ClientService.IClientService clientService = ClientServiceManager.ClientServices.FirstOrDefault(cs => cs.HasNotNullVariable("tel_number"));

            string phoneItem = ClientServiceContext[clientService].ValueFor<string>("tel_number")
                               ?? ClientServiceContext[clientService].ValueFor<string>("fin_tel_number");

            if (string.IsNullOrEmpty(phoneItem))
            {
                return false;
            }

            phoneInput.Value = new string(phoneItem.Where(char.IsDigit).ToArray());

            return true;
        }

        /// <summary>
        /// Recomputes completeness on every list change. It auto-submits when there is exactly one
        /// input that is complete and auto-proceeding, it was not prefilled, the list is not
        /// dynamic, and it is an OrdersInput whose first order has at most one product.
        /// </summary>
        private void OnInputsOnListChanged(object sender, ListChangedEventArgs o)
        {
            InputCompleted = Inputs.All(i => i.IsComplete);

            var autoProceed = Inputs.All(i => i.IsAutoProcced);

            if (Inputs.Count == 1 && InputCompleted && autoProceed && !_autoSetPerformed && !IsDynamicServiceList)
            {
                if (Inputs.FirstOrDefault() is OrdersInput ordersInput)
                {
                    if (ordersInput.Value.FirstOrDefault().Products.Count <= 1)
                    {
                        ExecuteNextCommand(null);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes each live-value input so that a change to it fetches fresh items for that
        /// input.
        /// </summary>
        private void WatchKeyValues(IEnumerable<ILiveValue> inputProperties)
        {
            foreach (var inputProperty in inputProperties)
            {
                if (inputProperty == null)
                {
                    return;
                }

                // Handlers attach to the inputs of the current list. A rebuild maps new input
                // objects, which are subscribed again here.
                inputProperty.LivePropertyChanged += (sender, args) =>
                {
                    ILiveValue selectValue = sender as ILiveValue;

                    if (selectValue == null)
                    {
                        return;
                    }

                    LoadListValues(selectValue);
                };
            }
        }

        /// <summary>
        /// Maps the completed inputs to properties on a background thread.
        /// SendGetLiveFieldsRequestInner then starts its own background task for the request.
        /// </summary>
        private void LoadListValues(ILiveValue property)
        {
            Utilities.Run.OnBackgroundThread(
                () =>
                {
                    var propertyList = new List<Property>(Inputs.Where(i => i.IsComplete).Select(AutoMapper.Mapper.Map<BaseInput, Property>));

                    SendGetLiveFieldsRequestInner(propertyList, property.Key, property.Filter);
                });
        }

        /// <summary>
        /// Opens the selection popup on the UI thread. The callback stores the chosen item; with
        /// InstantSelect it starts Next and returns false, otherwise it returns true.
        /// </summary>
        private void ShowSelectItemPage(ISelectValue selectValue)
        {
            Utilities.Run.OnUiThread(this,
                () =>
                {
                    if (selectValue == null)
                    {
                        throw new ArgumentNullException("selectValue");
                    }

                    UIDispatcher.ShowMessageBox(
                        new SelectKeyValuePopup(
                            selectValue.DisplayValue,
                            selectValue.HeaderDescription,
                            selectValue.ItemsList,
                            args =>
                            {
                                selectValue.SelectedItem = args.SelectedLiveValue;

                                if (selectValue.InstantSelect)
                                {
                                    ExecuteNextCommand(null);

                                    return false;
                                }

                                return true;
                            },
                            selectValue.DetailedDescription),
                        60, true, true, true);
                });
        }

        /// <summary>
        /// Stops QR polling, then sends only the completed inputs; incomplete inputs are left out
        /// of the property list.
        /// </summary>
        private void ExecuteNextCommand(object obj)
        {
            UIDispatcher.ShowWaitWindow(1512);

            _qrTimer?.Dispose();

            var propertyList = Inputs.Where(i => i.IsComplete).Select(AutoMapper.Mapper.Map<BaseInput, Property>).ToList();

            ValidateFieldsInner(propertyList);
        }

        /// <summary>
        /// The timer is stopped before leaving so it cannot validate after the page is gone.
        /// </summary>
        private void ExecuteBackCommand(object obj)
        {
            _qrTimer?.Dispose();

            UIDispatcher.ReturnFromService();
        }

        /// <summary>
        /// Opens a keyboard for an additional service id. When GenericServiceItems leaves a field
        /// null, the defaults are a limit of 12 characters and digit masks: 0 to 12 digits while
        /// typing, 1 to 12 to count as complete, and exactly 12 as full.
        /// </summary>
        private void ExecuteLoadAddGenericServiceCommand(object obj)
        {
            var textBox = new ExtTextBox { MaxChars = GenericServiceItems.MaxChars ?? 12 };

            textBox.ProcessMask = GenericServiceItems.ProcessMask ?? @"^\d{0,12}$";

            textBox.CompleteMask = GenericServiceItems.CompleteMask ?? @"^\d{1,12}$";

            textBox.FullMask = GenericServiceItems.FullMask ?? @"^\d{12}$";

            textBox.LabelText = LanguageContext.Translate(GenericServiceItems.InputLabelUid ?? 2983);

            textBox.Tag = LanguageContext.Translate(GenericServiceItems.InputTagUid ?? 2982);

            textBox.InputType = KeyboardType.Numeric;

            Garvifen.BusinessObjects.GenericPageProperties.GenericServiceItems id = GenericServiceItems;

            // GenericServiceItems is passed with OnGenericServiceSelected as the completion
            // callback.
            textBox.ShowKeyboard(null, null, null, null, OnGenericServiceSelected, id);
        }

        /// <summary>
        /// Takes a GenericServiceItem (its Name) or a plain string; any other argument stores null.
        /// The value goes under SelectedServiceKey or the default key shown, together with the
        /// add-service flag, and then Next runs.
        /// </summary>
        public void OnGenericServiceSelected(object args)
        {
            string value = null;

            if (args is GenericServiceItem genericServiceItem)
            {
                value = genericServiceItem.Name;
            }
            else if (args is string serviceItemName)
            {
                value = serviceItemName;
            }

            var keyName = GenericServiceItems?.SelectedServiceKey ?? "slected_generic_service";

            Variables[keyName, VariableType.String] = value;
            Variables["is_add_additional_service", VariableType.String] = "1";

            ExecuteNextCommand(null);
        }

        /// <summary>
        /// Uninitializing disposes the view model, which stops QR polling.
        /// </summary>
        public virtual void Uninitialize()
        {
            Dispose();
        }

        private void ReleaseUnmanagedResources()
        {
            _qrTimer?.Dispose();
        }

        /// <summary>
        /// orders_products is removed only when the add-service flag was present and removed.
        /// </summary>
        private void ClearParams()
        {
            if (Variables.Remove("is_add_additional_service"))
            {
                Variables.Remove("orders_products");
            }
        }

        /// <summary>
        /// Both the disposing and finalizer paths reach the timer through
        /// ReleaseUnmanagedResources.
        /// </summary>
        private void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();
            if (disposing)
            {
                _qrTimer?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because the timer has already been released here.
            GC.SuppressFinalize(this);
        }

        ~GenericPageViewModel()
        {
            Dispose(false);
        }
    }
}
