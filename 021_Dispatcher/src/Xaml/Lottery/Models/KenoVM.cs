namespace Dispatcher.Xaml.Lottery.Models
{
    /// <summary>
    /// View model of the Keno game page.
    /// </summary>
    public class KenoVM : LotteryVM
    {
    }
}
