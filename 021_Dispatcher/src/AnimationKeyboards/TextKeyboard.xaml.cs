using System.Collections.Generic;
using System.Windows;

using Interfaces.ClientService;
using Interfaces.UI.Interfaces;

using Dispatcher.Controls.Inputs;

using Utilities.ExtensionHelpers;

namespace Dispatcher.AnimationKeyboards
{
    /// <summary>
    /// Text keyboard for an input. It takes shift, caps lock and culture from the input, hides a
    /// password input's text ("IsPassword"), and offers a ready text ("Substitution", such as a
    /// name the client already typed elsewhere) that fills the input in one tap.
    /// </summary>
    public partial class TextKeyboard
    {
        private string _substitution;

        public TextKeyboard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Data context the keys are bound against; inherited from the keyboard when not set.
        /// </summary>
        public object KeyboardInputDataContext { get; set; }

        public bool IsKeyPad { get; set; }

        protected override void OnShowKeyboard(Dictionary<string, object> parameters, IClientService clientService)
        {
            var input = AttachedControl as ITextInput;

            if (parameters.SafeValue("IsPassword") as bool? == true && input is ExtTextBox textBox)
            {
                textBox.IsPassword = true;
            }

            _substitution = parameters.SafeValue("Substitution") as string;
            SubstitutionButton.Content = _substitution;
            SubstitutionButton.Visibility = string.IsNullOrEmpty(_substitution) ? Visibility.Collapsed : Visibility.Visible;

            if (KeyboardInputDataContext != null)
                KB.DataContext = KeyboardInputDataContext;
            if (input != null)
            {
                KB.AutoShift = input.AutoShift;
                KB.CapsLocked = input.CapsLocked;
                if (input.Culture != null)
                    KB.Culture = input.Culture;
            }

            KB.TargetIsEmpty = AttachedControl?.IsEmpty ?? true;
            KB.AttachedControl = AttachedControl;
        }

        protected override void OnHideKeyboard()
        {
            KB.AttachedControl = null;
        }

        protected override void OnAttachedTextChanged()
        {
            // Shift follows the input: an emptied input starts with a capital again.
            KB.TargetIsEmpty = AttachedControl?.IsEmpty ?? true;
        }

        private void SubstitutionClick(object sender, RoutedEventArgs e)
        {
            if (AttachedControl == null || string.IsNullOrEmpty(_substitution))
                return;

            AttachedControl.ClearAll();
            AttachedControl.Add(_substitution);
        }
    }
}
