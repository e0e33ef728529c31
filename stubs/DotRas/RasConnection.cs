// Plain stand-in for DotRas (Windows RAS): there are no dial-up connections here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DotRas
{
    public class RasLinkStatistics
    {
        public long LinkSpeed { get; set; }
        public long BytesReceived { get; set; }
        public long BytesTransmitted { get; set; }
    }

    public class RasConnection
    {
        public RasDevice Device { get; set; }

        public static ReadOnlyCollection<RasConnection> GetActiveConnections()
        {
            return new ReadOnlyCollection<RasConnection>(new List<RasConnection>());
        }

        public RasLinkStatistics GetLinkStatistics()
        {
            return new RasLinkStatistics();
        }

        public void HangUp(bool pollForDisconnect)
        {
        }
    }

    public class RasConnectionEventArgs : EventArgs
    {
        public RasConnectionEventArgs(RasConnection connection)
        {
            Connection = connection;
        }

        public RasConnection Connection { get; }
    }

    /// <summary>Raises nothing here: no RAS connection is ever made.</summary>
    public class RasConnectionWatcher
    {
        public bool EnableRaisingEvents { get; set; }
        public event EventHandler<RasConnectionEventArgs> Connected;
        public event EventHandler<RasConnectionEventArgs> Disconnected;
    }
}
