using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Garvifen.BusinessObjects.Firewall;
using NetFwTypeLib;

namespace RemoteController
{
    /// <summary>Windows Firewall rules, through its COM objects (Vista and later) or ipfw (XP).</summary>
    internal static class FirewallHelper
    {
        /// <summary>
        /// Vista and later report major version 6 or more; XP reports 5.
        /// </summary>
        public static bool IsNotXP => Environment.OSVersion.Version.Major >= 6;

        /// <summary>
        /// Builds a rule with whatever action and direction are given. Protocol is set before the
        /// ports, because the firewall accepts port lists only on TCP or UDP rules. Empty address
        /// and port strings leave the rule's defaults. Profiles is set to all, so the rule holds on
        /// every network type.
        /// </summary>
        public static INetFwRule CreateFirewallOutBlockRule(string name, NET_FW_IP_PROTOCOL_ protocol, NET_FW_ACTION_ action,
            NET_FW_RULE_DIRECTION_ direction, string remoteAddresses, string remotePorts, string localPorts)
        {
            var rule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
            rule.Name = name;
            rule.Protocol = (int)protocol;
            rule.Action = action;
            rule.Direction = direction;
            if (!string.IsNullOrEmpty(remoteAddresses))
                rule.RemoteAddresses = remoteAddresses;
            if (!string.IsNullOrEmpty(remotePorts))
                rule.RemotePorts = remotePorts;
            if (!string.IsNullOrEmpty(localPorts))
                rule.LocalPorts = localPorts;
            rule.Profiles = (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_ALL;
            rule.Enabled = true;
            return rule;
        }

        /// <summary>Each rule replaces the one of the same name.</summary>
        public static void AddOrUpdateFirewallRules(IEnumerable<INetFwRule> rules)
        {
            var policy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            foreach (var rule in rules)
            {
                try
                {
                    policy.Rules.Remove(rule.Name);
                }
                catch (Exception)
                {
                    // no rule of that name yet
                }
                // A failing Add throws out of the loop, and the remaining rules are not applied.
                policy.Rules.Add(rule);
            }
        }

        /// <summary>The server's rules as firewall rules.</summary>
        public static INetFwRule[] GetAllowInOutRules(List<FirewallRule> rules)
        {
            // Null gives an empty array. Protocol, Action and Direction are cast straight to the
            // COM enums, so the server must send the firewall's own numbers, for example 6 for
            // TCP.
            return (rules ?? new List<FirewallRule>())
                .Select(x => CreateFirewallOutBlockRule(x.Name, (NET_FW_IP_PROTOCOL_)x.Protocol, (NET_FW_ACTION_)x.Action,
                    (NET_FW_RULE_DIRECTION_)x.Direction, x.RemoteAddresses, x.RemotePorts, x.LocalPorts))
                .ToArray();
        }

        /// <summary>On XP the server's rules go to ipfw.</summary>
        public static void ApplyInOutRulesXp(List<FirewallRule> rules)
        {
            foreach (var rule in rules ?? new List<FirewallRule>())
            {
                // Any protocol other than TCP or UDP becomes "all". Only the allow action maps to
                // allow; every other action becomes deny.
                var protocol = rule.Protocol == (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP ? "tcp"
                    : rule.Protocol == (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP ? "udp" : "all";
                var verb = rule.Action == (int)NET_FW_ACTION_.NET_FW_ACTION_ALLOW ? "allow" : "deny";
                var remote = string.IsNullOrEmpty(rule.RemoteAddresses) ? "any" : rule.RemoteAddresses;
                // Ports follow the remote part after a space, for example "add allow tcp from me
                // to any 80 keep-state".
                var ports = string.IsNullOrEmpty(rule.RemotePorts) ? string.Empty : " " + rule.RemotePorts;
                var arguments = rule.Direction == (int)NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN
                    ? $"add {verb} {protocol} from {remote}{ports} to me keep-state"
                    : $"add {verb} {protocol} from me to {remote}{ports} keep-state";
                // Waits up to 10 seconds per rule, then goes on to the next one whether or not
                // ipfw has ended.
                using (var process = Process.Start(new ProcessStartInfo("ipfw", arguments) { UseShellExecute = false, CreateNoWindow = true }))
                    process?.WaitForExit(10000);
            }
        }
    }
}
