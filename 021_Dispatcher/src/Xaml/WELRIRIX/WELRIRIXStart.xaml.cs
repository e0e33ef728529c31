using Dispatcher.Commands;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using System.Windows;
using log4net;

namespace Dispatcher.Xaml.WELRIRIX
{
    /// <summary>
    /// Стартовая страница оплаты
    /// Interaction logic for WELRIRIXStart.xaml
    /// </summary>
    public partial class WELRIRIXStart : Page
    {
        #region Конструкторы
        /// <summary>
        /// Конструктор
        /// </summary>
        public WELRIRIXStart()
        {
            // Only builds the empty XAML grid. The page adds no state or handlers of its own.
            InitializeComponent();
        }
        #endregion
    }
}
