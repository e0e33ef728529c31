using System;

namespace Garvifen.BusinessObjects.Push
{
    /// <summary>
    /// A running poll of push answers, as the pages that start one see it.
    /// </summary>
    public interface IBasePushPooller : IDisposable
    {
        bool InPollProcess { get; }

        bool Disposed { get; }

        void WaitPollProcessEvent(int millisecondsTimeout = 35000);
    }
}
