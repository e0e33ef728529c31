using System.Linq;
using Dispatcher.Controls.Primitive;
using Xunit;

namespace Program.Tests
{
    public class ControlsTests
    {
        [Fact]
        public void PagingItemsShowsOnePageAtATimeAndPagesByItsCommands()
        {
            // 25 items in pages of 10: 1 to 10, 11 to 20, then a last page of 5.
            var items = Enumerable.Range(1, 25).Select(i => i.ToString()).ToList();
            var paging = new PagingItems<string>(items, 10);

            Assert.Equal(items.Take(10), paging.Items);
            Assert.True(paging.ShowNavigationsButtons);
            Assert.False(paging.PreviousCommand.CanExecute(null));

            paging.NextCommand.Execute(null);
            paging.NextCommand.Execute(null);
            Assert.Equal(items.Skip(20), paging.Items);
            Assert.False(paging.NextCommand.CanExecute(null));

            paging.PreviousCommand.Execute(null);
            Assert.Equal(items.Skip(10).Take(10), paging.Items);
            Assert.True(paging.PreviousCommand.CanExecute(null));
        }

        [Fact]
        public void PagingItemsOfOnePageOffersNoPaging()
        {
            // Three items in pages of three are one page: no navigation either way.
            var paging = new PagingItems<string>(new[] { "a", "b", "c" }, 3);

            Assert.Equal(new[] { "a", "b", "c" }, paging.Items);
            Assert.False(paging.ShowNavigationsButtons);
            Assert.False(paging.NextCommand.CanExecute(null));
            Assert.False(paging.PreviousCommand.CanExecute(null));
        }
    }
}
