/*
 * Code-behind for the cardholder name page, whose NameEnter field holds surname, first name and
 * patronymic joined by '>'. The constructor fills the field from the saved payer variables and may
 * restore Back and Next commands remembered in static fields by an earlier instance. Clicking the
 * page button splits the text back into the three payer variables plus a space-joined full name,
 * then runs NextCommand.
 */
using System.Windows;
using System.Windows.Input;
using Utilities.ExtensionHelpers;
using Dispatcher.Commands;
using Dispatcher.Helpers;
using Dispatcher.Controls.Buttons;

namespace Dispatcher.Xaml.MoneyTransfers
{
    /// <summary>
    /// Логика взаимодействия для EnterCardholderName.xaml
    /// </summary>
    public partial class EnterCardholderName
    {
        /// <summary>
        /// Shared by every instance of the page: each assignment through the BackCommand or
        /// NextCommand CLR setters records the value here, so a later instance can reuse it.
        /// </summary>
        private static ICommand _lastBackCommand = null;
        private static ICommand _lastNextCommand = null;


        public EnterCardholderName()
            : base()
        {
            InitializeComponent();
            SetLastCommand();

            // Example: surname "A", first name "B" and patronymic "C" give the input "A>B>C";
            // SafeString is applied to each variable before joining.
            NameEnter.SetInput = UserVariables["payer_surname"].SafeString() + ">" + UserVariables["payer_first_name"].SafeString()
                                          + ">" + UserVariables["payer_patronymic"].SafeString();
        }

        /// <summary>
        /// The defaults are the shared LoadPreviousPage and Validate commands; SetLastCommand
        /// compares against exactly these instances to tell whether another command was assigned.
        /// </summary>
        public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register("BackCommand",
            typeof(ICommand), typeof(EnterCardholderName),
            new PropertyMetadata(WindowCommands.LoadPreviousPage, Controls.Base.BaseContentControl.PropertyChangedCallback));


        public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register("NextCommand",
            typeof(ICommand), typeof(EnterCardholderName),
            new PropertyMetadata(WindowCommands.Validate, Controls.Base.BaseContentControl.PropertyChangedCallback));


        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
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


        private void PageButton_Click(object sender, RoutedEventArgs e)
        {
            // Example: "A>B>C" splits into "A", "B", "C" and payer_fio becomes "A B C"; the
            // indexing below requires at least two '>' separators in the text.
            string[] enteredInputData = NameEnter.Text.Split(new[] { '>' });
            UserVariables["payer_fio"] = NameEnter.Text.Replace(">", " ");
            UserVariables["payer_surname"] = enteredInputData[0];
            UserVariables["payer_first_name"] = enteredInputData[1];
            UserVariables["payer_patronymic"] = enteredInputData[2];
            NextCommand.Execute(null);
        }

        private void SetLastCommand()
        {
            // Runs only when the flag variable equals true.ToString(); the flag is removed at the
            // end, so the restore happens once per setting of it.
            if (Variables.HasVariable("NeedSetLastCommandsOnPreviousPage", true.ToString()))
            {
                // A command is replaced only while it still holds its default, so a value already
                // assigned is kept; going through the setter also records it again in the static
                // field.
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
