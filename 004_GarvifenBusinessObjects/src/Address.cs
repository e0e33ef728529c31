namespace Garvifen.BusinessObjects
{
    public class Address
    {
        public Address()
        {
        }

        public Address(long id, string name, string uri, ServiceTypes type, bool? reachable, string dnsIdentity, int priority, int? connectAfter)
        {
            Id = id;
            Name = name;
            Uri = string.IsNullOrEmpty(uri) ? null : new System.Uri(uri);
            Type = type;
            Reachable = reachable;
            DnsIdentity = dnsIdentity;
            Priority = priority;
            ConnectAfter = connectAfter;
        }

        public long Id { get; set; }
        public string Name { get; set; }
        public System.Uri Uri { get; set; }
        public ServiceTypes Type { get; set; }

        /// <summary>Null while the kiosk has not tried the address.</summary>
        public bool? Reachable { get; set; }
        public string DnsIdentity { get; set; }

        /// <summary>A lower number is tried first.</summary>
        public int Priority { get; set; }

        /// <summary>Minutes after the last successful contact before this address may be used.</summary>
        public int? ConnectAfter { get; set; }
    }
}
