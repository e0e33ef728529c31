/*
 * Wraps a single Counter so the counter edit page can bind to and edit it.
 */
using Garvifen.BusinessObjects.CommunalProperties;

namespace Dispatcher.Xaml.Communal
{
    public class CounterView
    {
        public Counter Counter { get; set; }
    }
}
