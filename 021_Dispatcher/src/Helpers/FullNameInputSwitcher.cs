using System;
using System.Linq;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls.Inputs;
using Dispatcher.Controls.Keyboards;

namespace Dispatcher.Helpers
{
    /// <summary>
    /// A page asks the client's full name either in the three-part input (surname, first name,
    /// patronymic: the old interface) or in one line. This switches the page's two inputs and
    /// reads the name from the one in use.
    /// </summary>
    public static class FullNameInputSwitcher
    {
        private const string Separator = " ";

        /// <summary>
        /// The kiosk property that turns the one-line input on ("1"); otherwise the three-part
        /// input is used.
        /// </summary>
        public const string SingleInputKioskProperty = "UseSingleFullNameInput";

        public static bool UseSingleInput => DBContext.KioskData.GetKioskProperty(SingleInputKioskProperty) == "1";

        /// <summary>
        /// Shows the input in use, fills it with the name already known and attaches the keyboard
        /// to it once the page is loaded.
        /// </summary>
        public static void Init(FrameworkElement page, TreepleGroupedInput legacyInput, ExtTextBox singleInput, TextKeyboard keyboard, string lastName, string firstName, string middleName)
        {
            var single = UseSingleInput;
            legacyInput.Visibility = single ? Visibility.Collapsed : Visibility.Visible;
            singleInput.Visibility = single ? Visibility.Visible : Visibility.Collapsed;
            legacyInput.TextSeparator = Separator;

            var parts = new[] { lastName, firstName, middleName };
            if (single)
            {
                singleInput.Text = string.Join(Separator, parts.Where(p => !string.IsNullOrEmpty(p)));
            }
            else
            {
                legacyInput.SetInput = string.Join(Separator, parts.Select(p => p ?? string.Empty));
            }

            page.Loaded += (sender, args) => keyboard.AttachedControl = single ? (Interfaces.UI.Interfaces.IBaseInput)singleInput : legacyInput;
        }

        /// <summary>
        /// [surname, first name, patronymic] from the three-part input; [null, null, full name]
        /// from the one-line input.
        /// </summary>
        public static string[] GetParts(TreepleGroupedInput legacyInput, ExtTextBox singleInput)
        {
            if (singleInput.Visibility == Visibility.Visible)
            {
                return new[] { null, null, singleInput.Text?.Trim() };
            }

            var parts = (legacyInput.Text ?? string.Empty).Split(new[] { Separator }, StringSplitOptions.None);
            return Enumerable.Range(0, 3).Select(i => i < parts.Length ? parts[i].Trim() : string.Empty).ToArray();
        }

        /// <summary>The entered name in one line, parts joined by a space.</summary>
        public static string GetFullName(TreepleGroupedInput legacyInput, ExtTextBox singleInput)
        {
            return string.Join(Separator, GetParts(legacyInput, singleInput).Where(p => !string.IsNullOrEmpty(p)));
        }
    }
}
