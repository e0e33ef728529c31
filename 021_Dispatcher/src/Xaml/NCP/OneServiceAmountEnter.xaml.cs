/*
 * Code-behind for a single-service amount entry page: it creates and attaches its view model and
 * refreshes the commission grid each time the money box content changes.
 */
namespace Dispatcher.Xaml.NCP
{
    using System.Windows;
    using System.Windows.Threading;

    using Dispatcher.Commands;
    using Dispatcher.Helpers;
    using Dispatcher.Xaml.NCP.ViewModels;

    /// <summary>
    /// Interaction logic for OneServiceAmountEnter.xaml
    /// </summary>
    public partial class OneServiceAmountEnter
    {
        public OneServiceAmountEnter()
        {
            InitializeComponent();
            var vm = new OneServiceAmountEnterViewModel();
            this.DataContext = vm;
            this.UninitializeOnUnload = vm;
            this.MoneyBox.ContentChanged += MoneyBox_ContentChanged;
            this.Unloaded += this.ServiceAmountEnter_Unloaded;
        }

        /// <summary>
        /// Detaches the ContentChanged handler on unload so the money box no longer calls into this
        /// page.
        /// </summary>
        void ServiceAmountEnter_Unloaded(object sender, RoutedEventArgs e)
        {
            this.MoneyBox.ContentChanged -= MoneyBox_ContentChanged;
        }

        void MoneyBox_ContentChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.ComissionGrid.Update();
        }
    }
}
