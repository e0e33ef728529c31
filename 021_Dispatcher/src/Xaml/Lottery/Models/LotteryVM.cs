using Dispatcher.Controls;

namespace Dispatcher.Xaml.Lottery.Models
{
    /// <summary>
    /// View model of a lottery game page.
    /// </summary>
    public class LotteryVM : PageVM
    {
    }
}
