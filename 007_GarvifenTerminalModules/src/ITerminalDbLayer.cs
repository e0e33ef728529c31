using Interfaces.DB;

namespace Garvifen.Terminal.Modules
{
    /// <summary>
    /// The terminal database as a whole: AppConfigurator hands the one layer it picks (the real one
    /// or, without a terminal certificate, the dummy) out as every one of these managers.
    /// </summary>
    public interface ITerminalDbLayer :
        IDBSettingsConfig,
        IDBServiceManager,
        IDBServerAddressManager,
        IDBKioskLockManager,
        IDBLanguageManager,
        IDBTrafficManager,
        IDBMultimediaManager,
        IDBSurveyManager,
        IDBStatisticManager,
        IDBPaymentManager,
        IDBPayoutManager,
        IDBPaymentMethodManager,
        IDBCassetteManager,
        IDBAdvertisementManager,
        IDbAdManager,
        IDBEventManager,
        IDBKioskEventManager,
        IDBKioskDeviceManager,
        IDBKioskData,
        IExecuteQuery,
        IDBPaymentContext,
        IDBTerminalDataProvider,
        IDBUserManager,
        IDBRequestCacheManager,
        IDBBillsManager,
        IDBAuthorizeManager,
        IDBLogsManager,
        IDBButtonsManager,
        IDBDispenserManager,
        IDBDetailsManager,
        IDBUiResourcesManager,
        IDBCertificates,
        IDBTerminalEvaluations,
        IDBToDos,
        IDBCashSnapshotManager,
        IDBServiceCardManager
    {
    }
}
