/*
 * Collects a date of birth and wires the page's Back and Next commands. The constructor binds the
 * DateInput to a UserVariables entry, may restore the commands saved from an earlier instance, and
 * then replaces any command still at its registered default with a page-specific RelayCommand. The
 * two static fields are shared by every instance, and each command setter writes to them. So
 * whatever was last assigned can be brought back the next time the page is built, but only when
 * the NeedSetLastCommandsOnPreviousPage variable asks for it.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Dispatcher.Controls;
using Utilities;
using Garvifen.BusinessObjects;
using Dispatcher.Commands;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Inputs;
using Dispatcher.Controls.Converters;
using Dispatcher.Context;
using Dispatcher.Xaml.Generic.Data;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Generic
{
    /// <summary>
    /// Логика взаимодействия для DateOfBirthEnter.xaml
    /// </summary>
    public partial class DateOfBirthEnter : Page
    {
        /// <summary>
        /// Shared by all instances. It is written by every BackCommand assignment, including the
        /// constructor's own, and read by SetLastCommand.
        /// </summary>
        private static ICommand _lastBackCommand = null;
        private static ICommand _lastNextCommand = null;

        /// <summary>
        /// The default WindowCommands values act as markers: the constructor and SetLastCommand
        /// replace a command only while it still equals its default.
        /// </summary>
        public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register(nameof(BackCommand), typeof(ICommand), typeof(DateOfBirthEnter), new PropertyMetadata(WindowCommands.LoadPreviousPage, Controls.Base.BaseContentControl.PropertyChangedCallback));
        public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register(nameof(NextCommand), typeof(ICommand), typeof(DateOfBirthEnter), new PropertyMetadata(WindowCommands.Validate, Controls.Base.BaseContentControl.PropertyChangedCallback));

        public override string PageArea
        {
            get { return PaymentEnums.PageAreaTypes.FullNameConfirm.ToString(); }
        }

        public DateOfBirthEnter()
        {
            InitializeComponent();

            SetBindingToDateOfBirthInput();

            SetLastCommand();

            // Next runs a pending "AfterDateOfBirthEnterAction" if a non-null one is stored.
            // Otherwise it validates services. The assignment also records the new command in
            // _lastNextCommand.
            if (NextCommand == WindowCommands.Validate)
            NextCommand = new RelayCommand(o =>
                            {
                                if (GlobalVariables.TryPopVariable<Action>("AfterDateOfBirthEnterAction", out var afterDateOfBirthEnterAction) &&
                                    afterDateOfBirthEnterAction != null)
                                {
                                    afterDateOfBirthEnterAction.Invoke();
                                }
                                else
                                {
                                    ModuleContext.RequisitesValidator.ValidateServices();
                                }
                            });

            // Back goes through GoToPreviousPage rather than the default LoadPreviousPage command.
            if (BackCommand == WindowCommands.LoadPreviousPage)
            BackCommand = new RelayCommand(o =>
                                            {
                                                Helpers.UIDispatcher.GoToPreviousPage(null, true);
                                            });
        }
        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            // The value is also stored in the static field, so a later instance can restore it in
            // SetLastCommand.
            set
            {
                SetValue(BackCommandProperty, value);
                _lastBackCommand = value;
            }
        }

        public ICommand NextCommand
        {
            get { return (ICommand)GetValue(NextCommandProperty); }
            set
            {
                SetValue(NextCommandProperty, value);
                _lastNextCommand = value;
            }
        }

        private void SetBindingToDateOfBirthInput()
        {
            // The key is the value stored under "date_of_birth" when that variable exists, or the
            // literal name otherwise. For example, a stored value "dob" gives the path
            // "UserVariables[dob]".
            string path = "UserVariables[{0}]";
            object key = Variables.HasVariable("date_of_birth") ? Variables["date_of_birth"] : "date_of_birth";
            path = string.Format(path, key);

            Binding binding = new Binding();
            binding.Path = new PropertyPath(path);
            // The path is read on this page (its UserVariables): the page has no DataContext.
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // The input shows an empty string when the path cannot be resolved.
            binding.FallbackValue = string.Empty;
            DateOfBirth.SetBinding(DateInput.InputTextProperty, binding);
        }

        /// <summary>
        /// Runs only when the flag variable holds "True", and it clears the flag afterwards, so a
        /// restore happens once per request. A saved command replaces only a property that still
        /// holds its default, which leaves one already set by the page's XAML alone.
        /// </summary>
        private void SetLastCommand()
        {
            if (Variables.HasVariable("NeedSetLastCommandsOnPreviousPage", true.ToString()))
            {
                if (_lastNextCommand != null && NextCommand == WindowCommands.Validate)
                {
                    NextCommand = _lastNextCommand;
                }
                if (_lastBackCommand != null && BackCommand == WindowCommands.LoadPreviousPage)
                {
                    BackCommand = _lastBackCommand;
                }
                Variables.Remove("NeedSetLastCommandsOnPreviousPage");
            }
        }
    }
}
