/*
 * Code-behind for a PopupBox popup; its constructor only loads the components defined in its
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Containers;

namespace Dispatcher.Xaml.CityID.Popups
{
    /// <summary>
    /// Interaction logic for SelectCityIdFlow.xaml
    /// </summary>
    public partial class SelectCityIdFlow : PopupBox
    {
        public SelectCityIdFlow() 
        {
            InitializeComponent();
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
