/*
 * Gives the dispatcher one static point of access to its database service interfaces. Each
 * property resolves its interface from DependencyManager the first time it is read and keeps the
 * instance in a private static field. Nothing is resolved until a property is read, so
 * registrations must be in place before first use. No locking guards the first read.
 */
using Interfaces.DB;
using Utilities;

namespace Dispatcher.Context
{
    public static class DBContext
    {
        /// <summary>
        /// Caches for the properties below. Each field stays null until its property is read, and
        /// stays null while the resolver returns null.
        /// </summary>
        private static IDBKioskData _kioskData;
        private static IDBAuthorizeManager _authorizeData;
        private static IDBPaymentContext _paymentContext;
        private static IDBUserManager _userManager;
        private static IDBEventManager _eventManager;
        private static IDBManager _dbManager;
        private static IDBServiceManager _serviceManager;
        private static IDBMultimediaManager _multimediaManager;
        private static IDBSettingsConfig _settingsConfigManager;
        private static IDBCertificates _certificates;

        /// <summary>
        /// The ?? assignment resolves once and returns the stored instance on later reads. A null
        /// result leaves the field null, so the next read calls Resolve again.
        /// </summary>
        public static IDBKioskData KioskData => _kioskData ?? (_kioskData = DependencyManager.Resolve<IDBKioskData>());
        public static IDBAuthorizeManager AuthorizeManager => _authorizeData ?? (_authorizeData = DependencyManager.Resolve<IDBAuthorizeManager>());
        public static IDBPaymentContext PaymentContext =>_paymentContext ?? (_paymentContext = DependencyManager.Resolve<IDBPaymentContext>());
        public static IDBUserManager UserManager => _userManager ?? (_userManager = DependencyManager.Resolve<IDBUserManager>());
        public static IDBEventManager EventManager => _eventManager ?? (_eventManager = DependencyManager.Resolve<IDBEventManager>());
        public static IDBManager DBManager => _dbManager ?? (_dbManager = DependencyManager.Resolve<IDBManager>());
        public static IDBServiceManager ServiceManager => _serviceManager ?? (_serviceManager = DependencyManager.Resolve<IDBServiceManager>());
        public static IDBMultimediaManager MultimediaManager => _multimediaManager ?? (_multimediaManager = DependencyManager.Resolve<IDBMultimediaManager>());
        public static IDBSettingsConfig SettingsConfigManager => _settingsConfigManager ?? (_settingsConfigManager = DependencyManager.Resolve<IDBSettingsConfig>());
        public static IDBCertificates Certificates => _certificates ?? (_certificates = DependencyManager.Resolve<IDBCertificates>());
    }
}
