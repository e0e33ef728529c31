using System.Text.RegularExpressions;

namespace Network.Data
{
    /// <summary>
    /// One row of "route print 0.0.0.0": an active route (destination, mask, gateway, interface,
    /// metric) or a persistent one (destination, mask, gateway, metric).
    /// </summary>
    public class WindowsRoute
    {
        private const string OnLink = "On-link";
        private const string DefaultMetric = "Default";

        public string Destination { get; set; }
        public string Mask { get; set; }
        public string Gateway { get; set; }
        public string Interface { get; set; }
        public string Metric { get; set; }
        public bool IsPersistent { get; set; }

        public bool IsOnLinkGateway => string.Equals(Gateway, OnLink, System.StringComparison.OrdinalIgnoreCase);

        public bool IsAutoMetric => string.IsNullOrEmpty(Metric) || string.Equals(Metric.Trim(), DefaultMetric, System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Seven groups come from the active-route pattern, five from the persistent one. Anything
        /// else gives null.
        /// </summary>
        public static WindowsRoute Parse(Match match)
        {
            if (match == null || !match.Success)
                return null;
            var g = match.Groups;
            if (g.Count == 7)
                return new WindowsRoute { Destination = g[1].Value, Mask = g[2].Value, Gateway = g[3].Value, Interface = g[5].Value, Metric = g[6].Value };
            if (g.Count == 5)
                return new WindowsRoute { Destination = g[1].Value, Mask = g[2].Value, Gateway = g[3].Value, Metric = g[4].Value.Trim(), IsPersistent = true };
            return null;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3} {4}{5}", Destination, Mask, Gateway, Interface, Metric, IsPersistent ? " persistent" : string.Empty);
        }
    }
}
