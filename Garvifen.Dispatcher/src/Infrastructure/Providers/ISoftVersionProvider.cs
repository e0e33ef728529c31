namespace Garvifen.Dispatcher.Infrastructure.Providers
{
    public interface ISoftVersionProvider
    {
        /// <summary>
        /// Version of the running watchdog, null when none runs; isActual is false then.
        /// </summary>
        string GetWatchdogVersionToShow(out bool isActual);
    }
}
