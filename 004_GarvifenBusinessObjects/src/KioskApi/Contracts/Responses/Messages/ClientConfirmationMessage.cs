/*
 * Message shown to the client, with flags for error display, ending the poll and returning to the
 * default page.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages
{
    public class ClientConfirmationMessage : IBaseMessageResponse
    {
        public string Message { get; set; }
        public bool IsErrorMessage { get; set; }
        public bool NeedEndPoll { get; set; }
        public bool ReturnToDefaultPage { get; set; }
    }
}
