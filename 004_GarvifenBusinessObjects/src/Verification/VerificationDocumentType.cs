namespace Garvifen.BusinessObjects.Verification
{
    /// <summary>
    /// Вид документа, которым клиент может пройти верификацию.
    /// </summary>
    public class VerificationDocumentType
    {
        public int DocumentTypeId { get; set; }

        public string DocumentTypeName { get; set; }
    }
}
