using Dispatcher.Controls;
using Dispatcher.Xaml.Lottery.Models;

namespace Dispatcher.Xaml.Lottery.Base
{
    /// <summary>
    /// Base page of the lottery games: holds the game's view model.
    /// </summary>
    public class LotteryPage : Page
    {
        /// <summary>
        /// Whether the page asks for the current jackpot; the games that show none turn it off
        /// before the base initialization.
        /// </summary>
        protected bool needJackpotFetch = true;

        public LotteryVM ViewModel { get; set; }
    }
}
