using Garvifen.BusinessObjects.User;

namespace Interfaces.DB
{
    public interface IDBUserManager : IDBKioskData
    {
        User GetUser(string login, string passwordMD5);

        /// <summary>
        /// Returns bool?, so null is a possible answer besides true and false; userGroupId may also
        /// be null.
        /// </summary>
        bool? IsOnlySurvey(int? userGroupId);

        int ServiceUsersCount { get; }

        void UpdateNeedToSendEncashmentCheckToEmailByUserId(int userId, bool needTоSendEncashmentCheckToEmail);
    }
}
