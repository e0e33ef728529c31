namespace Dispatcher.Xaml.Lottery.Models
{
    /// <summary>
    /// View model of the "second of luck" game page.
    /// </summary>
    public class SecondVM : LotteryVM
    {
    }
}
