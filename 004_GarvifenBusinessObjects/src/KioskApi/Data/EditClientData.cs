/*
 * Client edit data for a session: new name, email, and an optional consent flag and date.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data
{
    using System;

    public class EditClientData
    {
        public string SessionGuid { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public bool? PersonalDataProcessingAgree { get; set; }
        public DateTime? PersonalDataProcessingAgreeDate { get; set; }
    }
}
