/*
 * Drives a page with two modes, chosen by the view model's IsIbanMode, where one of three inputs
 * is active at a time and receives the on-screen number pad. The view model is taken from
 * VariableCachedData in OnInitialized, and per-service input settings are pushed onto the
 * controls. A page-level mouse-up hook finds which input was tapped, and a mode change reselects
 * that mode's first input. Both routes go through SetCurrentInput, which moves the highlight,
 * rebinds NumPad and refreshes the arrows. Loaded and Unloaded swap each other in, so handlers are
 * attached only while the page is in the tree.
 */
using System.Windows;
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.CombinatedCreditCard
{
    public partial class CreditCard : Page
    {
        /// <summary>
        /// View model set in OnInitialized; Loaded and Unloaded touch its PropertyChanged only when
        /// it is not null.
        /// </summary>
        private CreditCardVM _vm;
        /// <summary>
        /// Input currently bound to NumPad, null until the first SetCurrentInput and always
        /// compared by reference.
        /// </summary>
        private Interfaces.UI.Interfaces.IBaseInput _currentInput;
        /// <summary>
        /// Kept in a field so RemoveHandler receives the same delegate instance that AddHandler
        /// registered.
        /// </summary>
        private readonly MouseButtonEventHandler _previewMouseUpHandler;

        public CreditCard()
        {
            InitializeComponent();
            _previewMouseUpHandler = OnPreviewMouseUp;
            // Passing true delivers mouse-up even after a child control has marked it handled, so
            // taps inside the inputs still select them.
            AddHandler(PreviewMouseUpEvent, _previewMouseUpHandler, true);

            Loaded += CreditCard_Loaded;
            Unloaded += CreditCard_Unloaded;
        }

        private void CreditCard_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached on each run and reattached by Unloaded, so this setup happens once per
            // time the page is loaded into the tree.
            Loaded -= CreditCard_Loaded;
            Unloaded -= CreditCard_Unloaded;
            Unloaded += CreditCard_Unloaded;
            RemoveHandler(PreviewMouseUpEvent, _previewMouseUpHandler);
            AddHandler(PreviewMouseUpEvent, _previewMouseUpHandler, true);
            if (_vm != null)
            {
                // Removing before adding keeps a single subscription when Loaded runs again.
                _vm.PropertyChanged -= Vm_PropertyChanged;
                _vm.PropertyChanged += Vm_PropertyChanged;
            }

            // AgreementID is highlighted here only; SetCurrentInput never toggles its highlight,
            // so it stays lit after the number pad moves elsewhere.
            AgreementID.SetHighlight(true);
            SelectFirstInput();
        }

        private void CreditCard_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= CreditCard_Unloaded;
            if (_vm != null)
            {
                _vm.PropertyChanged -= Vm_PropertyChanged;
            }

            RemoveHandler(PreviewMouseUpEvent, _previewMouseUpHandler);
            // Re-arms Loaded so that returning to the page repeats the setup.
            Loaded += CreditCard_Loaded;
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a mode switch matters here: the new mode's first input takes the number pad.
            if (e.PropertyName == nameof(CreditCardVM.IsIbanMode))
            {
                SelectFirstInput();
            }
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            RequisitesValidator.CloseKioskLock(null);
            ClientService.ClearValidationVariables();

            _vm = VariableCachedData.ModelFor<CreditCardVM>();
            DataContext = _vm;
            ApplyServiceSettings(_vm);
        }

        private void ApplyServiceSettings(CreditCardVM vm)
        {
            string val;

            // A setting overrides the control only when GetInputSetting returns non-null, so
            // absent settings keep the XAML values. Agreement masks come from CreditCardService,
            // IBAN masks from IbanService, and phone settings from IbanTansferService.
            if ((val = vm.GetInputSetting(vm.CreditCardService, "AgreementID", "DisplayPattern")) != null) AgreementID.DisplayPattern = val;
            if ((val = vm.GetInputSetting(vm.CreditCardService, "AgreementID", "CompleteMask")) != null) AgreementID.CompleteMask = val;
            if ((val = vm.GetInputSetting(vm.CreditCardService, "AgreementID", "ProcessMask")) != null) AgreementID.ProcessMask = val;

            if ((val = vm.GetInputSetting(vm.IbanService, "IbanEnter", "DisplayPattern")) != null) IbanEnter.DisplayPattern = val;
            if ((val = vm.GetInputSetting(vm.IbanService, "IbanEnter", "FullMask")) != null) IbanEnter.FullMask = val;
            if ((val = vm.GetInputSetting(vm.IbanService, "IbanEnter", "CompleteMask")) != null) IbanEnter.CompleteMask = val;
            if ((val = vm.GetInputSetting(vm.IbanService, "IbanEnter", "ProcessMask")) != null) IbanEnter.ProcessMask = val;

            if ((val = vm.GetInputSetting(vm.IbanTansferService, "Phone", "Mask")) != null) Phone.Mask = val;
            if ((val = vm.GetInputSetting(vm.IbanTansferService, "Phone", "Codes")) != null) Phone.Codes = val;
        }

        protected override void DialogReject(object sender)
        {
            UIDispatcher.LoadDefaultPageWithService();
        }

        private void CardTab_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as CreditCardVM).IsIbanMode = false;
        }

        private void IbanTab_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as CreditCardVM).IsIbanMode = true;
        }

        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = e.OriginalSource as DependencyObject;
            // Climbs from the tapped element until one of the three inputs is reached. A tap
            // outside all of them ends at a null parent and leaves the current input unchanged.
            while (dep != null)
            {
                if (ReferenceEquals(dep, AgreementID) ||
                    ReferenceEquals(dep, IbanEnter) ||
                    ReferenceEquals(dep, Phone))
                {
                    SetCurrentInput(dep as Interfaces.UI.Interfaces.IBaseInput);
                    return;
                }
                dep = GetParent(dep);
            }
        }

        private void SelectFirstInput()
        {
            // Without a view model the page falls back to card mode and AgreementID.
            bool isIban = (DataContext as CreditCardVM)?.IsIbanMode ?? false;
            Interfaces.UI.Interfaces.IBaseInput input = isIban ? (Interfaces.UI.Interfaces.IBaseInput)IbanEnter : AgreementID;
            SetCurrentInput(input);
        }

        private void SetCurrentInput(Interfaces.UI.Interfaces.IBaseInput input)
        {
            // Returning early on the same input skips rebinding NumPad and recomputing the arrows.
            if (ReferenceEquals(_currentInput, input)) return;

            if (!ReferenceEquals(_currentInput, AgreementID))
            {
                _currentInput?.SetHighlight(false);
            }

            _currentInput = input;

            if (!ReferenceEquals(_currentInput, AgreementID))
            {
                _currentInput.SetHighlight(true);
            }

            NumPad.AttachedControl = _currentInput;

            UpdateArrows();
        }

        private void UpdateArrows()
        {
            bool hasPhone = (DataContext as CreditCardVM)?.HasPhoneTransfer ?? false;

            // An arrow shows only when phone transfer exists and its own input is current. For
            // example, with HasPhoneTransfer true and Phone current, PhoneArrow is visible and
            // IbanArrow is collapsed; with AgreementID current, both are collapsed.
            IbanArrow.Visibility = hasPhone && ReferenceEquals(_currentInput, IbanEnter)
                ? Visibility.Visible
                : Visibility.Collapsed;

            PhoneArrow.Visibility = hasPhone && ReferenceEquals(_currentInput, Phone)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private static DependencyObject GetParent(DependencyObject d)
        {
            // VisualTreeHelper accepts only Visual or Visual3D, so content elements such as text
            // runs are climbed through the logical tree instead.
            if (d is System.Windows.Media.Visual || d is System.Windows.Media.Media3D.Visual3D)
                return System.Windows.Media.VisualTreeHelper.GetParent(d);
            return System.Windows.LogicalTreeHelper.GetParent(d);
        }
    }
}
