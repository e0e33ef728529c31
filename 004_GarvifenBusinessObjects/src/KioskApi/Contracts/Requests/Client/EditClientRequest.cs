/*
 * Client edit request: name, email, and a nullable consent flag and date, which may be left unset.
 */
using System;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client
{
    public class EditClientRequest
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public bool? PersonalDataProcessingAgree { get; set; }
        public DateTime? PersonalDataProcessingAgreeDate { get; set; }
    }
}
