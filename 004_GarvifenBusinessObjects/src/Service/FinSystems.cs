namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Финансовая система, через которую проводится платеж по услуге.
    /// </summary>
    public enum FinSystems
    {
        Undefined = 0
    }
}
