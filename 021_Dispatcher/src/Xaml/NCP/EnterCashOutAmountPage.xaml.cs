/*
 * Code-behind for a cash-out amount page that creates its view model and refreshes the commission
 * grid whenever the money box changes. It also carries a back command and a next action over from
 * one instance to the next. Static fields remember the last values given through the CLR setters.
 * Each new page copies them in while its own are still unset or at the default.
 */
namespace Dispatcher.Xaml.NCP
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Dispatcher.Controls.Base;
    using Dispatcher.Xaml.NCP.ViewModels;
    using Dispatcher.Commands;

    /// <summary>
    /// Interaction logic for EnterCashOutAmountPage.xaml
    /// </summary>
    public partial class EnterCashOutAmountPage
    {
        /// <summary>
        /// Defaults to WindowCommands.LoadPreviousPage; SetLastCommand treats that exact reference
        /// as meaning no back command has been chosen yet.
        /// </summary>
        public static readonly DependencyProperty BackCommandProperty =
            DependencyProperty.Register(nameof(BackCommand),
                                        typeof(ICommand),
                                        typeof(EnterCashOutAmountPage),
                                        new PropertyMetadata(WindowCommands.LoadPreviousPage, PropertyChangedCallback));

        /// <summary>
        /// Shared by every instance of the page: the last back command and next action assigned
        /// through the CLR setters, reused by later pages in SetLastCommand.
        /// </summary>
        private static ICommand _lastBackCommand = null;
        private static Action<object> _lastNextAction = null;

        private Action<object> _nextAction;
        public Action<object> NextAction
        {
            get => _nextAction;
            // Also stored statically and forwarded to the view model. Forwarding works only once
            // DataContext holds the view model, which is why the constructor calls SetLastCommand
            // after assigning it.
            set {
                _nextAction = value;
                _lastNextAction = value;
                if (this.DataContext is EnterCashOutAmountPageViewModel vm) {
                    vm.NextAction = _nextAction;
                }
            }
        }

        public EnterCashOutAmountPage()
        {
            InitializeComponent();
            var vm = new EnterCashOutAmountPageViewModel();
            this.DataContext = vm;
            this.UninitializeOnUnload = vm;
            this.MoneyBox.ContentChanged += MoneyBox_ContentChanged;
            this.Unloaded += this.ServiceAmountEnter_Unloaded;
            SetLastCommand();
        }

        void ServiceAmountEnter_Unloaded(object sender, RoutedEventArgs e)
        {
            this.MoneyBox.ContentChanged -= MoneyBox_ContentChanged;
        }

        void MoneyBox_ContentChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.ComissionGrid.Update();
        }

        public ICommand BackCommand
        {
            // Only this CLR setter records _lastBackCommand; a value written by binding or XAML
            // goes to the dependency property directly and is not remembered.
            set
            {
                _lastBackCommand = value;
                SetValue(BackCommandProperty, value);
            }
            get => (ICommand)GetValue(BackCommandProperty);
        }

        void SetLastCommand() {
            if (_lastNextAction != null && NextAction == null) {
                NextAction = _lastNextAction;
            }
            // Reference comparison: a back command is restored only while this page still has the
            // default. For example, after an earlier page got BackCommand = X, a new page still at
            // the default also gets X.
            if (_lastBackCommand != null && BackCommand == WindowCommands.LoadPreviousPage) {
                BackCommand = _lastBackCommand;
            }
        }
    }
}
