namespace Garvifen.BusinessObjects.Firewall
{
    /// <summary>
    /// A firewall rule the server gives the kiosk (GetFirewallRules); handed on to the firewall
    /// helper as it is.
    /// </summary>
    public class FirewallRule
    {
    }
}
