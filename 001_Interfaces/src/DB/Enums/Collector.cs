namespace Interfaces.DB.Enums
{
    /// <summary>
    /// Who collects the kiosk's cash (KIOSK_PROPERTIES key 'Encashmentor').
    /// </summary>
    public enum Collector
    {
        Agent
    }
}
