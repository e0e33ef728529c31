namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Whether a service can be paid now: Open (also read as Available), Expires (out of its
    /// time) or Empty (nothing left to sell).
    /// </summary>
    public enum ServiceStatus
    {
        Open,
        Available = Open,
        Expires,
        Empty
    }
}
