namespace Interfaces.DB.Enums
{
    public enum KioskConfigParameters
    {
        SelectedBillAcceptor,
        PhysicalComPort,
        PrinterManager,
        UseSecuritySettingsForVirtualPort,
        EnableRouteUpdating,
        IsR23RouteUpdating,
        IsFirewallEnabled,
        /// <summary>
        /// DotNetFWVersion shares this value. Converting either member to a string may yield either
        /// name, so compare members by value.
        /// </summary>
        NetFrameworkVersion,
        /// <summary>The same stored key as NetFrameworkVersion.</summary>
        DotNetFWVersion = NetFrameworkVersion
    }
}
