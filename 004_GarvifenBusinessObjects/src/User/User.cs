namespace Garvifen.BusinessObjects.User
{
    /// <summary>
    /// A service-menu user (USERS row).
    /// </summary>
    public class User
    {
        public int UserID { get; set; }

        public string UserName { get; set; }

        public string UserLogin { get; set; }

        public string UserPassword { get; set; }

        public string UserMail { get; set; }

        /// <summary>
        /// These three are nullable, and null means not set.
        /// </summary>
        public int? UserGroupProfileId { get; set; }

        public bool? NeedToSendEncashmentCheckToEmail { get; set; }

        public int? UserRoleId { get; set; }
    }
}
