/*
 * Asks for the fields to fill for a verification, by optional verification id or type id, with the
 * document type chosen so far.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification
{
    public class VerificationFieldsToFillRequest
    {
        public long? VerificationId { get; set; }
        public int? VerificationTypeId { get; set; }
        public VerificationFields Fields { get; set; }
    }

    public class VerificationFields
    {
        public int? SelectedVerificationDocTypeId { get; set; }
    }
}
