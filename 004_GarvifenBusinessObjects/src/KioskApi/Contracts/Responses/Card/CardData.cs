/*
 * Response data holding one card number as a string.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Card
{
    public class CardData
    {
        public string RealCardNumber { get; set; }
    }
}
