namespace Garvifen.BusinessObjects.Firewall
{
    /// <summary>
    /// A firewall rule the server gives the kiosk (GetFirewallRules); handed on to the firewall
    /// helper as it is.
    /// </summary>
    public class FirewallRule
    {
        public string Name { get; set; }

        /// <summary>IP protocol number: 6 TCP, 17 UDP, 256 any.</summary>
        public int Protocol { get; set; }

        /// <summary>1 in, 2 out.</summary>
        public int Direction { get; set; }

        /// <summary>0 block, 1 allow.</summary>
        public int Action { get; set; }

        public string RemoteAddresses { get; set; }

        public string RemotePorts { get; set; }

        public string LocalPorts { get; set; }
    }
}
