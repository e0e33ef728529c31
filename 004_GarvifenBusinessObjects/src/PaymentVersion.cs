namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Version of the non-cash payment protocol of a service.
    /// </summary>
    public enum PaymentVersion
    {
        Ver1 = 1,
        Ver2 = 2,
        Ver3 = 3,
        Ver4 = 4
    }
}
