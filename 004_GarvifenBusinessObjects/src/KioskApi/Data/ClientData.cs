/*
 * Serializable client profile: id, name, phone, email, nullable consent flag and date, and an
 * optional multimedia id.
 */
using System;

namespace Garvifen.BusinessObjects.KioskApi.Data
{
    [Serializable]
    public class ClientData
    {
        /// <summary>
        /// Constant store name, equal to the class name; changing it changes the key callers use.
        /// </summary>
        public const string SESSION_STORE_NAME = "ClientData";

        public int ClientId { get; set; }
        public string Name { get; set; }
        public string MobilePhone { get; set; }
        public string Email { get; set; }
        public bool? PersonalDataProcessingAgree { get; set; }
        public DateTime? PersonalDataProcessingAgreeDate { get; set; }
        public decimal? MultimediaId { get; set; }
    }
}
