/*
 * Code-behind for a page whose constructor only builds the content defined in its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Xaml
{
    public partial class InfoPSPage
    {
        #region Конструкторы

        public InfoPSPage()
        {
            InitializeComponent();
        }
        #endregion

    }
}
