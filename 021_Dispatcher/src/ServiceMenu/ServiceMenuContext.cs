/*
 * Holds the logged-in service-menu user's details as a single process-wide instance created lazily
 * under a lock. Clear resets the same four properties the constructor sets; the other properties
 * keep their values.
 */
using System.Windows;
using Dispatcher.Context;

namespace Dispatcher.ServiceMenu
{
    class ServiceMenuContext
    {
        static ServiceMenuContext instance;

		public static ServiceMenuContext Instance
		{
			get
			{
				// The lock makes sure concurrent first calls create only one instance.
				lock (Locker)
					return instance ?? (instance = new ServiceMenuContext());
			}
		}

		private ServiceMenuContext()
        {
            IsSystemUser = false;
            UserID = 0;
            UserLogin = string.Empty;
            UserName = string.Empty; 
        }

        public bool IsSystemUser { get; set; }
        public int UserID { get; set; }
        public string UserLogin { get; set; }
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public int? UserGroupProfileId { get; set; }
        public bool NeedToSendEncashmentCheckToEmail { get; set; }
        public bool? IsOnlySurvey { get; set; }
        public int? UserRoleId { get; set; }

        public void Clear()
        {
            IsSystemUser = false;
            UserID = 0;
            UserLogin = string.Empty;
            UserName = string.Empty;
        }

        /// <summary>
        /// Static initializers run before the first Instance access, so the lock object exists even
        /// though it is declared last.
        /// </summary>
        private static readonly object Locker = new object();
    }
}
