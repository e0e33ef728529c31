/*
 * Serializable passport record of a client: document number, optional birth date, issuing text,
 * optional numeric identification code, and client id.
 */
using System;

namespace Garvifen.BusinessObjects.KioskApi.Data
{
    [Serializable]
    public class ClientPassport
    {
        public long PassportId { get; set; }
        public string DocumentNo { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string PassportIssued { get; set; }
        public long? IdentificationCode { get; set; }
        public int ClientId { get; set; }
    }
}
