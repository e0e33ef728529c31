/*
 * Items control that subscribes to its item container generator's ItemsChanged event in its
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dispatcher.Controls.Containers
{
    public class CacheableItemsControl : ItemsControl
    {
        public CacheableItemsControl()
        {
            ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
        }

        private void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
        }
    }
}
