/*
 * Gives CommunalUtility items the ItemsData template, and any other item, including null, the
 * ButtonAddService template.
 */
using System.Windows;
using System.Windows.Controls;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Dispatcher.Xaml.Communal
{
    public class CommunalUtilityItemsSelector : DataTemplateSelector
    {
        public DataTemplate ItemsData { get; set; }
        public DataTemplate ButtonAddService { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is CommunalUtility)
               return ItemsData;
            return ButtonAddService;
        }
    }
}
