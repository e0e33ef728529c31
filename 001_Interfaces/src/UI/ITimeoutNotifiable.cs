/*
 * Single TimerTimeout hook. IPage extends this interface, so every page implements it.
 */
namespace Interfaces.UI
{
    public interface ITimeoutNotifiable
    {
        void TimerTimeout();
    }
}
