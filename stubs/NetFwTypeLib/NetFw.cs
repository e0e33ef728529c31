// Plain stand-in for the NetFwTypeLib COM interop (Windows Firewall). The COM classes behind
// these interfaces exist only on Windows; callers create them by ProgID.
namespace NetFwTypeLib
{
    public enum NET_FW_PROFILE_TYPE2_
    {
        NET_FW_PROFILE2_DOMAIN = 1,
        NET_FW_PROFILE2_PRIVATE = 2,
        NET_FW_PROFILE2_PUBLIC = 4,
        NET_FW_PROFILE2_ALL = 0x7fffffff
    }

    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_ALLOW = 1,
        NET_FW_ACTION_MAX = 2
    }

    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6,
        NET_FW_IP_PROTOCOL_UDP = 17,
        NET_FW_IP_PROTOCOL_ANY = 256
    }

    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2,
        NET_FW_RULE_DIR_MAX = 3
    }

    public interface INetFwProfile
    {
        bool FirewallEnabled { get; set; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    public interface INetFwRule
    {
        string Name { get; set; }
        int Protocol { get; set; }
        NET_FW_ACTION_ Action { get; set; }
        NET_FW_RULE_DIRECTION_ Direction { get; set; }
        string RemoteAddresses { get; set; }
        string RemotePorts { get; set; }
        string LocalPorts { get; set; }
        bool Enabled { get; set; }
        int Profiles { get; set; }
    }

    public interface INetFwRules
    {
        void Add(INetFwRule rule);
        void Remove(string name);
        INetFwRule Item(string name);
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
        bool get_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType);
        void set_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType, bool enabled);
        void set_BlockAllInboundTraffic(NET_FW_PROFILE_TYPE2_ profileType, bool block);
        void set_DefaultOutboundAction(NET_FW_PROFILE_TYPE2_ profileType, NET_FW_ACTION_ action);
        void set_DefaultInboundAction(NET_FW_PROFILE_TYPE2_ profileType, NET_FW_ACTION_ action);
    }
}
