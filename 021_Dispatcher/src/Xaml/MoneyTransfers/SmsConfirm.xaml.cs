/*
 * Code-behind for the SMS confirmation page, exposing Back and Next command properties that
 * default to the shared LoadPreviousPage and Validate commands and can be replaced by whoever
 * opens it. A ShowDetails flag with change notification is switched on at construction when the
 * NeedShowDetailsOnSmsPage variable equals true.ToString().
 */
using System.Windows;
using System.Windows.Input;
using Dispatcher.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MoneyTransfers.PopUps;
using static Dispatcher.Commands.WindowCommands;
using Dispatcher.Controls;

namespace Dispatcher.Xaml.MoneyTransfers
{
    /// <summary>
    /// Логика взаимодействия для SmsConfirm.xaml
    /// </summary>
    public partial class SmsConfirm
    {
        private bool _showDetails;

        public SmsConfirm()
        {
            InitializeComponent();
            // The variable is only read here, not removed, so it also affects later instances of
            // this page while it stays set.
            if (Variables.HasVariable("NeedShowDetailsOnSmsPage", true.ToString()))
            {
                ShowDetails = true;
            }
        }

        /// <summary>
        /// The using static import lets LoadPreviousPage and Validate be named without the
        /// WindowCommands prefix; both properties use the base control's change callback.
        /// </summary>
        public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register("BackCommand",
            typeof(ICommand), typeof(SmsConfirm),
            new PropertyMetadata(LoadPreviousPage, Controls.Base.BaseContentControl.PropertyChangedCallback));

        public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register("NextCommand",
            typeof(ICommand), typeof(SmsConfirm),
            new PropertyMetadata(Validate, Controls.Base.BaseContentControl.PropertyChangedCallback));

        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }

        public ICommand NextCommand
        {
            get { return (ICommand)GetValue(NextCommandProperty); }
            set { SetValue(NextCommandProperty, value); }
        }

        public bool ShowDetails
        {
            get { return _showDetails; }
            set
            {
                // Equal values return early, so setting true twice raises only one notification.
                if (_showDetails == value)
                {
                    return;
                }
                _showDetails = value;
                NotifyPropertyChanged(nameof(ShowDetails));
            }
        }
    }
}
