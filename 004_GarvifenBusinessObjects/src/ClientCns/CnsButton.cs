namespace Garvifen.BusinessObjects.ClientCns
{
    /// <summary>
    /// A confirmation-method button the server offers (the choose_cns_method_buttons variable).
    /// </summary>
    public class CnsButton
    {
        public CnsButtonIconType IconType { get; set; }
    }
}
