/*
 * Shows a phone-entry page whose PhoneInput text is bound two-way to a user variable. The
 * variable's key can be overridden through another variable. Assignments made through the
 * BackCommand and NextCommand setters are also kept in static fields shared by all instances. A
 * later instance can take those commands back when a flag variable asks for it. The constructor
 * binds first, then restores the remembered commands, and only then applies the Ecommerce override
 * for the next button.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Dispatcher.Commands;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Payments;


namespace Dispatcher.Xaml.Generic
{
    /// <summary>
    /// Interaction logic for PhoneEnter.xaml
    /// </summary>
    public partial class PhoneEnterPage : Controls.Page
    {
        /// <summary>
        /// This single static instance is the registered default for NextCommand, and
        /// SetLastCommand compares against it by reference. Its parameter o is passed on to
        /// Validate inside the callback given to CheckIfNeedEnterPayAmont.
        /// </summary>
        private static ICommand _defaultNextCommand = new RelayCommand(o =>
        {
            UIDispatcher.CheckIfNeedEnterPayAmont(() => WindowCommands.Validate.Execute(o));
        });

        /// <summary>
        /// These fields are filled only by the CLR setters below. Values applied straight through
        /// SetValue or a binding bypass the setters and are not recorded.
        /// </summary>
        private static ICommand _lastBackCommand = null;
        private static ICommand _lastNextCommand = null;

        public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register("BackCommand", typeof(ICommand), typeof(PhoneEnterPage), new PropertyMetadata(WindowCommands.LoadPreviousPage, BaseContentControl.PropertyChangedCallback));
        public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register("NextCommand", typeof(ICommand), typeof(PhoneEnterPage), new PropertyMetadata(_defaultNextCommand, BaseContentControl.PropertyChangedCallback));
        
        public PhoneEnterPage()
        {
            InitializeComponent();
            SetBindingToPhoneInput();
            // This runs before the Ecommerce check, so on that payment method the override below
            // replaces any restored next command.
            SetLastCommand();

            if (PaymentMethod.Ecommerce.IsEqual(ClientServiceContext.PayMethod))
            {
                // Going through the setter also stores this command in _lastNextCommand, where a
                // later instance can pick it up.
                NextCommand = new RelayCommand(a =>
                {
                    ClientServiceContext.LoadChoosePaymentMethodPage(true, false);
                });
            }
        }

        /// <summary>
        /// Команда що спрацьовує на кнопку "назад"
        /// </summary>
        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set
            {
                SetValue(BackCommandProperty, value);
                _lastBackCommand = value;
            }
        
        }

        /// <summary>
        /// Команда що спрацьовує на кнопку "далі"
        /// </summary>
        public ICommand NextCommand
        {
            get { return (ICommand)GetValue(NextCommandProperty); }
            set
            {
                SetValue(NextCommandProperty, value);
                _lastNextCommand = value;
            }
        }

        private void SetBindingToPhoneInput()
        {
            var varName = "UserVariables[{0}]";
            // When no override variable exists, the key is tel_number, so the path becomes
            // "UserVariables[tel_number]".
            var phonePropertyOverride = Variables.HasVariable("phone_property_override") ? Variables["phone_property_override"] : "tel_number";
            varName = string.Format(varName, phonePropertyOverride);

            var binding = new Binding();
            binding.Path = new PropertyPath(varName);
            // The path is read on this page (its UserVariables): the page has no DataContext.
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            // The variable is written on every keystroke rather than when focus leaves the input.
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // The input shows an empty string when the path cannot be resolved.
            binding.FallbackValue = string.Empty;

            Phone.SetBinding(Controls.Inputs.PhoneInput.TextProperty, binding);
        }

        private void SetLastCommand()
        {
            // The restore runs only when HasVariable reports the flag together with
            // true.ToString(), which is "True".
            if (Variables.HasVariable(VarName.NeedSetLastCommandsOnPreviousPage, true.ToString()))
            {
                // The reference comparison replaces the command only while it is still the
                // default. A command already set elsewhere, such as in the markup, is kept.
                if (_lastNextCommand != null && NextCommand == _defaultNextCommand)
                {
                    // The setter writes the same value back into the static field, so the
                    // remembered command does not change.
                    NextCommand = _lastNextCommand;
                }
                if (_lastBackCommand != null && BackCommand == WindowCommands.LoadPreviousPage)
                {
                     BackCommand = _lastBackCommand;
                }
                // The flag is removed so the restore happens once per time the flag is set.
                Variables.Remove(VarName.NeedSetLastCommandsOnPreviousPage);
            }
        }
    }
}
