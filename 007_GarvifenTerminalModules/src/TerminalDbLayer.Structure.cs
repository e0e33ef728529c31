using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Garvifen.BusinessObjects.Event;
using Interfaces;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.DB.Events;
using Interfaces.Event;
using Interfaces.Exceptions;
using Garvifen.Terminal.Modules.Helper;
using Garvifen.Terminal.Modules.Properties;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer : IDBServerAddressManager,
    IDBAuthorizeManager, IDbAdManager, IDBBillsManager, IDBButtonsManager,
    IDBCashSnapshotManager,
    IDBServiceCardManager, IDBCassetteManager, IDBCertificates,
    IDBKioskDeviceManager, IDBDetailsManager, IDBEventManager,
    IExecuteQuery, IDBKioskData, IDBKioskLockManager, IDBLanguageManager,
    IDBPaymentMethodManager, IDBLogsManager, IDBMultimediaManager,
    IDBPaymentContext, IDBPaymentManager, IDBAdvertisementManager,
    IDBDispenserManager, IDBPayoutManager, IDBRequestCacheManager,
    IRestoreDatabasePassword, IDBServiceManager, IDBStatisticManager, IDBSurveyManager,
    IDBTerminalEvaluations, IDBToDos, IDBTrafficManager, IDBUiResourcesManager,
    IDBUserManager, ITerminalDbLayer, IDBManager, IInitializable,
    IDBTerminalDataProvider, IDBKioskEventManager, IDBSettingsConfig
    {
        #region fields

        /// <summary>
        /// Static, so one lock object is shared by every TerminalDbLayer instance in the process,
        /// not one per instance.
        /// </summary>
        private static object _billsHistoryLocker = new object();

        /// <summary>
        /// Static counter shared by every instance; it lives for the whole process and is not
        /// stored in the database.
        /// </summary>
        private static int _notSavedLogId = 0;
        /// <summary>
        /// Static list of EventLog entries shared by every instance; it is a plain List, so code
        /// that touches it from several threads must lock around it.
        /// </summary>
        private static List<EventLog> _logsThatCouldNotBeSavedInDatabase =
            new List<EventLog>();

        /// <summary>
        /// Pairs an advertisement id with a service id in a single row-shaped object.
        /// </summary>
        private class AdService
        {
            public int AdId { get; set; }
            public int ServiceId { get; set; }
        }

        /// <summary>
        /// Fixed set of four event codes kept in a static list shared by every instance; the list
        /// is mutable, so anything that adds to it changes it for all instances.
        /// </summary>
        private static List<EventCode> _allwaysSendEvents = new List<EventCode> { EventCode.SupportOperatorLogin, EventCode.PrintStatusTaskDone, EventCode.Cassette1Replaced, EventCode.Cassette2Replaced };

        /// <summary>
        /// Static lock object shared across all instances, kept separate from _locker and
        /// _billsHistoryLocker.
        /// </summary>
        private static object _terminalEvaluationsLocker = new object();

        /// <summary>
        /// Returns true when the database appears to belong to the given terminal. The stored kiosk
        /// property is checked first; if it is missing or not a number, that check counts as
        /// passed. The id of the last open cassette is then checked, because its upper 32 bits hold
        /// a terminal id.
        /// </summary>
        public bool CheckForCompatibility(int terminalId)
        {
            bool result = false;

            // Held across both checks so the kiosk property and the cassette id are read under the
            // same lock.
            lock (_locker)
            {
                string property = GetKioskProperty(KioskPropertyKeys.KioskPropertyValue);
                int id;
                // Only a stored value that parses as an integer is compared; an empty or
                // non-numeric value falls through to the else branch.
                if (!string.IsNullOrEmpty(property) && int.TryParse(property, out id))
                {
                    if (id == terminalId)
                    {
                        result = true;
                    }
                }
                else
                {
                    // With no usable stored id, the database is treated as not yet bound to any
                    // terminal, so it is accepted.
                    result = true;
                }

                if (result)
                {
                    // Example: a cassette id of (5L << 32) | 17 = 21474836497 shifts right by 32
                    // to 5, so it matches terminal 5 and no other. A value of 0 means there is no
                    // open cassette, and this check is skipped.
                    long lastOpenCassetteId = LastOpenCassetteId;
                    if (lastOpenCassetteId != 0 && (lastOpenCassetteId >> 32) != terminalId)
                        result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the string from the current Connection object on each access rather than keeping a
        /// copy.
        /// </summary>
        public string ConnectionString => Connection.ConnectionString;

        /// <summary>
        /// One static logger named "TerminalDbLayer" is shared by every instance and used by the
        /// methods below.
        /// </summary>
        public static readonly ILog Logger = LogManager.GetLogger("TerminalDbLayer");

        #endregion fields

        /// <summary>
        /// Brings the schema up to the newest version by running each upgrade script from the
        /// stored version onward. Each case falls through to the next with goto, so a database at
        /// version 108 runs the scripts for 108, 109 and 110 in turn and reports newVersion 111.
        /// When the stored version matches no case (0, 73, or 111 and above), nothing runs and
        /// newVersion equals oldVersion.
        /// </summary>
        public void UpdateDbStructure(out int oldVersion, out int newVersion)
        {
            // Holds _locker for the whole chain so no other locked operation sees the schema
            // between two steps.
            lock (_locker)
            {
                // Read only once, before any script runs; the steps after that do not read the
                // database version again.
                oldVersion = DbVersion;
                newVersion = oldVersion;
                switch (oldVersion)
                {
                    case 1:
                        // Each step commits its own transaction, so if a later script throws, the
                        // earlier steps stay applied and the exception escapes before the out
                        // values reach the caller.
                        UpdateDbStructureInternal(Resources.Version1, 2, out _, out newVersion);
                        goto case 2;
                    case 2:
                        UpdateDbStructureInternal(Resources.Version2, 3, out _, out newVersion);
                        goto case 3;
                    case 3:
                        UpdateDbStructureInternal(Resources.Version3, 4, out _, out newVersion);
                        goto case 4;
                    case 4:
                        UpdateDbStructureInternal(Resources.Version4, 5, out _, out newVersion);
                        goto case 5;
                    case 5:
                        UpdateDbStructureInternal(Resources.Version5, 6, out _, out newVersion);
                        goto case 6;
                    case 6:
                        UpdateDbStructureInternal(Resources.Version6, 7, out _, out newVersion);
                        goto case 7;
                    case 7:
                        UpdateDbStructureInternal(Resources.Version7, 8, out _, out newVersion);
                        goto case 8;
                    case 8:
                        UpdateDbStructureInternal(Resources.Version8, 9, out _, out newVersion);
                        goto case 9;
                    case 9:
                        UpdateDbStructureInternal(Resources.Version9, 10, out _, out newVersion);
                        goto case 10;
                    case 10:
                        UpdateDbStructureInternal(Resources.Version10, 11, out _, out newVersion);
                        goto case 11;
                    case 11:
                        UpdateDbStructureInternal(Resources.Version11, 12, out _, out newVersion);
                        goto case 12;
                    case 12:
                        UpdateDbStructureInternal(Resources.Version12, 13, out _, out newVersion);
                        goto case 13;
                    case 13:
                        UpdateDbStructureInternal(Resources.Version13, 14, out _, out newVersion);
                        goto case 14;
                    case 14:
                        UpdateDbStructureInternal(Resources.Version14, 15, out _, out newVersion);
                        goto case 15;
                    case 15:
                        UpdateDbStructureInternal(Resources.Version15, 16, out _, out newVersion);
                        goto case 16;
                    case 16:
                        UpdateDbStructureInternal(Resources.Version16, 17, out _, out newVersion);
                        goto case 17;
                    case 17:
                        UpdateDbStructureInternal(Resources.Version17, 18, out _, out newVersion);
                        goto case 18;
                    case 18:
                        UpdateDbStructureInternal(Resources.Version18, 19, out _, out newVersion);
                        goto case 19;
                    case 19:
                        UpdateDbStructureInternal(Resources.Version19, 20, out _, out newVersion);
                        goto case 20;
                    case 20:
                        UpdateDbStructureInternal(Resources.Version20, 21, out _, out newVersion);
                        goto case 21;
                    case 21:
                        UpdateDbStructureInternal(Resources.Version21, 22, out _, out newVersion);
                        goto case 22;
                    case 22:
                        UpdateDbStructureInternal(Resources.Version22, 23, out _, out newVersion);
                        goto case 23;
                    case 23:
                        UpdateDbStructureInternal(Resources.Version23, 24, out _, out newVersion);
                        goto case 24;
                    case 24:
                        UpdateDbStructureInternal(Resources.Version24, 25, out _, out newVersion);
                        goto case 25;
                    case 25:
                        UpdateDbStructureInternal(Resources.Version25, 26, out _, out newVersion);
                        goto case 26;
                    case 26:
                        UpdateDbStructureInternal(Resources.Version26, 27, out _, out newVersion);
                        goto case 27;
                    case 27:
                        UpdateDbStructureInternal(Resources.Version27, 28, out _, out newVersion);
                        goto case 28;
                    case 28:
                        UpdateDbStructureInternal(Resources.Version28, 29, out _, out newVersion);
                        goto case 29;
                    case 29:
                        UpdateDbStructureInternal(Resources.Version29, 30, out _, out newVersion);
                        goto case 30;
                    case 30:
                        UpdateDbStructureInternal(Resources.Version30, 31, out _, out newVersion);
                        goto case 31;
                    case 31:
                        UpdateDbStructureInternal(Resources.Version31, 32, out _, out newVersion);
                        goto case 32;
                    case 32:
                        UpdateDbStructureInternal(Resources.Version32, 33, out _, out newVersion);
                        goto case 33;
                    case 33:
                        UpdateDbStructureInternal(Resources.Version33, 34, out _, out newVersion);
                        goto case 34;
                    case 34:
                        UpdateDbStructureInternal(Resources.Version34, 35, out _, out newVersion);
                        goto case 35;
                    case 35:
                        UpdateDbStructureInternal(Resources.Version35, 36, out _, out newVersion);
                        goto case 36;
                    case 36:
                        UpdateDbStructureInternal(Resources.Version36, 37, out _, out newVersion);
                        goto case 37;
                    case 37:
                        UpdateDbStructureInternal(Resources.Version37, 38, out _, out newVersion);
                        goto case 38;
                    case 38:
                        UpdateDbStructureInternal(Resources.Version38, 39, out _, out newVersion);
                        goto case 39;
                    case 39:
                        UpdateDbStructureInternal(Resources.Version39, 40, out _, out newVersion);
                        goto case 40;
                    case 40:
                        UpdateDbStructureInternal(Resources.Version40, 41, out _, out newVersion);
                        goto case 41;
                    case 41:
                        UpdateDbStructureInternal(Resources.Version41, 42, out _, out newVersion);
                        goto case 42;
                    case 42:
                        UpdateDbStructureInternal(Resources.Version42, 43, out _, out newVersion);
                        goto case 43;
                    case 43:
                        UpdateDbStructureInternal(Resources.Version43, 44, out _, out newVersion);
                        goto case 44;
                    case 44:
                        UpdateDbStructureInternal(Resources.Version44, 45, out _, out newVersion);
                        goto case 45;
                    case 45:
                        UpdateDbStructureInternal(Resources.Version45, 46, out _, out newVersion);
                        goto case 46;
                    case 46:
                        UpdateDbStructureInternal(Resources.Version46, 47, out _, out newVersion);
                        goto case 47;
                    case 47:
                        UpdateDbStructureInternal(Resources.Version47, 48, out _, out newVersion);
                        goto case 48;
                    case 48:
                        UpdateDbStructureInternal(Resources.Version48, 49, out _, out newVersion);
                        goto case 49;
                    case 49:
                        UpdateDbStructureInternal(Resources.Version49, 50, out _, out newVersion);
                        goto case 50;
                    case 50:
                        UpdateDbStructureInternal(Resources.Version50, 51, out _, out newVersion);
                        goto case 51;
                    case 51:
                        UpdateDbStructureInternal(Resources.Version51, 52, out _, out newVersion);
                        goto case 52;
                    case 52:
                        UpdateDbStructureInternal(Resources.Version52, 53, out _, out newVersion);
                        goto case 53;
                    case 53:
                        UpdateDbStructureInternal(Resources.Version53, 54, out _, out newVersion);
                        goto case 54;
                    case 54:
                        UpdateDbStructureInternal(Resources.Version54, 55, out _, out newVersion);
                        goto case 55;
                    case 55:
                        UpdateDbStructureInternal(Resources.Version55, 56, out _, out newVersion);
                        goto case 56;
                    case 56:
                        UpdateDbStructureInternal(Resources.Version56, 57, out _, out newVersion);
                        goto case 57;
                    case 57:
                        UpdateDbStructureInternal(Resources.Version57, 58, out _, out newVersion);
                        goto case 58;
                    case 58:
                        UpdateDbStructureInternal(Resources.Version58, 59, out _, out newVersion);
                        goto case 59;
                    case 59:
                        UpdateDbStructureInternal(Resources.Version59, 60, out _, out newVersion);
                        goto case 60;
                    case 60:
                        UpdateDbStructureInternal(Resources.Version60, 61, out _, out newVersion);
                        goto case 61;
                    case 61:
                        UpdateDbStructureInternal(Resources.Version61, 62, out _, out newVersion);
                        goto case 62;
                    case 62:
                        UpdateDbStructureInternal(Resources.Version62, 63, out _, out newVersion);
                        goto case 63;
                    case 63:
                        UpdateDbStructureInternal(Resources.Version63, 64, out _, out newVersion);
                        goto case 64;
                    case 64:
                        UpdateDbStructureInternal(Resources.Version64, 65, out _, out newVersion);
                        goto case 65;
                    case 65:
                        UpdateDbStructureInternal(Resources.Version65, 66, out _, out newVersion);
                        goto case 66;
                    case 66:
                        UpdateDbStructureInternal(Resources.Version66, 67, out _, out newVersion);
                        goto case 67;
                    case 67:
                        UpdateDbStructureInternal(Resources.Version67, 68, out _, out newVersion);
                        goto case 68;
                    case 68:
                        UpdateDbStructureInternal(Resources.Version68, 69, out _, out newVersion);
                        goto case 69;
                    case 69:
                        UpdateDbStructureInternal(Resources.Version69, 70, out _, out newVersion);
                        goto case 70;
                    case 70:
                        UpdateDbStructureInternal(Resources.Version70, 71, out _, out newVersion);
                        goto case 71;
                    case 71:
                        UpdateDbStructureInternal(Resources.Version71, 72, out _, out newVersion);
                        goto case 72;
                    case 72:
                        // This step jumps from 72 straight to 74, so there is no case 73; a
                        // database that reports 73 matches no case and is left as it is.
                        UpdateDbStructureInternal(Resources.Version72, 74, out _, out newVersion);
                        goto case 74;
                    case 74:
                        UpdateDbStructureInternal(Resources.Version74, 75, out _, out newVersion);
                        goto case 75;
                    case 75:
                        UpdateDbStructureInternal(Resources.Version75, 76, out _, out newVersion);
                        goto case 76;
                    case 76:
                        UpdateDbStructureInternal(Resources.Version76, 77, out _, out newVersion);
                        goto case 77;
                    case 77:
                        UpdateDbStructureInternal(Resources.Version77, 78, out _, out newVersion);
                        goto case 78;
                    case 78:
                        UpdateDbStructureInternal(Resources.Version78, 79, out _, out newVersion);
                        goto case 79;
                    case 79:
                        UpdateDbStructureInternal(Resources.Version79, 80, out _, out newVersion);
                        goto case 80;
                    case 80:
                        UpdateDbStructureInternal(Resources.Version80, 81, out _, out newVersion);
                        goto case 81;
                    case 81:
                        UpdateDbStructureInternal(Resources.Version81, 82, out _, out newVersion);
                        goto case 82;
                    case 82:
                        UpdateDbStructureInternal(Resources.Version82, 83, out _, out newVersion);
                        goto case 83;
                    case 83:
                        UpdateDbStructureInternal(Resources.Version83, 84, out _, out newVersion);
                        goto case 84;
                    case 84:
                        UpdateDbStructureInternal(Resources.Version84, 85, out _, out newVersion);
                        goto case 85;
                    case 85:
                        UpdateDbStructureInternal(Resources.Version85, 86, out _, out newVersion);
                        goto case 86;
                    case 86:
                        UpdateDbStructureInternal(Resources.Version86, 87, out _, out newVersion);
                        goto case 87;
                    case 87:
                        UpdateDbStructureInternal(Resources.Version87, 88, out _, out newVersion);
                        goto case 88;
                    case 88:
                        UpdateDbStructureInternal(Resources.Version88, 89, out _, out newVersion);
                        goto case 89;
                    case 89:
                        UpdateDbStructureInternal(Resources.Version89, 90, out _, out newVersion);
                        goto case 90;
                    case 90:
                        UpdateDbStructureInternal(Resources.Version90, 91, out _, out newVersion);
                        goto case 91;
                    case 91:
                        UpdateDbStructureInternal(Resources.Version91, 92, out _, out newVersion);
                        goto case 92;
                    case 92:
                        UpdateDbStructureInternal(Resources.Version92, 93, out _, out newVersion);
                        goto case 93;
                    case 93:
                        UpdateDbStructureInternal(Resources.Version93, 94, out _, out newVersion);
                        goto case 94;
                    case 94:
                        UpdateDbStructureInternal(Resources.Version94, 95, out _, out newVersion);
                        goto case 95;
                    case 95:
                        UpdateDbStructureInternal(Resources.Version95, 96, out _, out newVersion);
                        goto case 96;
                    case 96:
                        UpdateDbStructureInternal(Resources.Version96, 97, out _, out newVersion);
                        goto case 97;
                    case 97:
                        UpdateDbStructureInternal(Resources.Version97, 98, out _, out newVersion);
                        goto case 98;
                    case 98:
                        UpdateDbStructureInternal(Resources.Version98, 99, out _, out newVersion);
                        goto case 99;
                    case 99:
                        UpdateDbStructureInternal(Resources.Version99, 100, out _, out newVersion);
                        goto case 100;
                    case 100:
                        UpdateDbStructureInternal(Resources.Version100, 101, out _, out newVersion);
                        goto case 101;
                    case 101:
                        UpdateDbStructureInternal(Resources.Version101, 102, out _, out newVersion);
                        goto case 102;
                    case 102:
                        UpdateDbStructureInternal(Resources.Version102, 103, out _, out newVersion);
                        goto case 103;
                    case 103:
                        UpdateDbStructureInternal(Resources.Version103, 104, out _, out newVersion);
                        goto case 104;
                    case 104:
                        UpdateDbStructureInternal(Resources.Version104, 105, out _, out newVersion);
                        goto case 105;
                    case 105:
                        UpdateDbStructureInternal(Resources.Version105, 106, out _, out newVersion);
                        goto case 106;
                    case 106:
                        UpdateDbStructureInternal(Resources.Version106, 107, out _, out newVersion);
                        goto case 107;
                    case 107:
                        UpdateDbStructureInternal(Resources.Version107, 108, out _, out newVersion);
                        goto case 108;
                    case 108:
                        UpdateDbStructureInternal(Resources.Version108, 109, out _, out newVersion);
                        goto case 109;
                    case 109:
                        UpdateDbStructureInternal(Resources.Version109, 110, out _, out newVersion);
                        goto case 110;
                    case 110:
                        // The last step ends with break. To add version 111, add a case 111 and
                        // change this break to goto case 111.
                        UpdateDbStructureInternal(Resources.Version110, 111, out _, out newVersion);
                        break;
                }
            }
        }

        public bool IntegrityCheck(out string message)
        {
            bool result;

            var errorMessage = message = string.Empty;

            try
            {
                using (var command = new SQLiteCommand(@"PRAGMA integrity_check;", Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            errorMessage = reader.GetString(reader.GetOrdinal("integrity_check"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }

            result = (errorMessage == "ok");
            if (!result)
            {
                Logger.Error(errorMessage);
                message = errorMessage;
            }
            return result;
        }

        /// <summary>
        /// Runs IntegrityCheck and, when it fails, rebuilds the database through Recreate and
        /// records a DbDamaged event. The return value is the result of the check, so false means
        /// the database was damaged and has been rebuilt.
        /// </summary>
        public bool IntegrityCheckAndRecreateIfDamaged(bool withoutCert = false)
        {
            Logger.Info("Проверка БД на целостность");

            var result = IntegrityCheck(out string message);
            if (!result)
            {
                Logger.Info("БД повреждена, создание новой БД...");

                // Any exception from Recreate is not caught here, so it reaches the caller before
                // the success message is logged.
                Recreate(withoutCert);

                Logger.Info("БД создана успешно.");
                try
                {
                    // The check's failure text goes into the event description. Any exception from
                    // writing the event is swallowed so that it cannot undo a rebuild that has
                    // already succeeded.
                    AddToEventLog(EventSource.SystemAgent, EventCode.DbDamaged, $"БД повреждена: {message}");
                }
                catch { }
            }
            else
            {
                Logger.Info("Проверка на целостность прошла успешно.");
            }
            return result;
        }

        /// <summary>
        /// Reads the schema version from the CONFIG table's dbVersion row on every access,
        /// returning 0 when that row is missing. A value that is not an integer makes
        /// Convert.ToInt32 throw. The getter takes no lock itself; UpdateDbStructure reads it while
        /// holding _locker.
        /// </summary>
        public int DbVersion
        {
            get
            {
                var result = 0;
                // LIMIT 1 means only the first matching row is used, even if the key appears more
                // than once.
                const string query = @"SELECT value FROM CONFIG WHERE key = 'dbVersion' LIMIT 1";

                using (var command = new SQLiteCommand(query, Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            result = Convert.ToInt32(reader.GetString(reader.GetOrdinal("value")));
                        }
                    }
                }

                return result;
            }
        }

        #region private, protected methods

        /// <summary>
        /// Runs one upgrade script inside a transaction and reports assignVersion through both out
        /// parameters. The reported version comes from the argument and is not read back from the
        /// database, and every caller discards currentVersion.
        /// </summary>
        private void UpdateDbStructureInternal(string insertion, int assignVersion, out int currentVersion, out int newVersion)
        {
            using (var transaction = Connection.BeginTransaction())
            {
                // The command takes the whole script text, so a script may hold several
                // statements, and all of them share this transaction.
                using (var command = new SQLiteCommand(insertion, Connection, transaction))
                {
                    command.ExecuteNonQuery();
                }
                // Committing only after ExecuteNonQuery returns means a script that throws never
                // reaches the commit.
                transaction.CheckAndCommit(true);
            }

            currentVersion = assignVersion;
            newVersion = currentVersion;
        }

        #endregion private, protected methods

        /// <summary>
        /// Checks only that the database file exists at _fullName. It does not open the file or
        /// check whether it can be read.
        /// </summary>
        public bool DbExists()
        {
            return File.Exists(_fullName);
        }

        /// <summary>
        /// Parameterless overload. C# picks it over the overload below when no arguments are given,
        /// because it needs no default values. It keeps the current _cryptoDatabasePassword and
        /// returns false without doing anything when Exists is false.
        /// </summary>
        public bool RecreateDb()
        {
            bool result = false;

            // Both locks are always taken in the same order, _recreateLocker and then _locker, in
            // both overloads.
            lock (_recreateLocker)
            {
                lock (_locker)
                {
                    if (Exists)
                    {
                        // The database is uninitialized and its connection closed and cleared
                        // before the file is moved, because the file cannot be renamed while it is
                        // still open.
                        Uninitialize();
                        Connection.Close();
                        _connection = null;
                        // Gets the terminal id from the installed terminal certificate so the
                        // renamed file records which terminal it belonged to.
                        int terminalId = Certificates.GetTerminalID(Certificates.GetTerminalCertificate());
                        // The old file is kept under the base file name plus the terminal id, a
                        // local timestamp to the second and the suffix _old.db, so two recreations
                        // for the same terminal within the same second produce the same name.
                        string newDbName = Path.Combine(_dirName, $"{Path.GetFileNameWithoutExtension(TerminalDbLayer.FileName)}_{terminalId}_{DateTime.Now.ToString("dd.MM.yyyy_HH-mm-ss")}_old.db");

                        // File.Move throws when the target name already exists. If that or a later
                        // step fails, the exception propagates, and any move already made is not
                        // undone.
                        File.Move(_fullName, newDbName);
                        // The steps run in order: create the empty database, set its password,
                        // migrate it to the newest schema, record the event, and then initialize.
                        Create();
                        SetPassword(_cryptoDatabasePassword, _standartConnectionString);
                        // The new database is migrated from whatever version Create leaves it at,
                        // through the same chain that existing databases use.
                        UpdateDbStructure(out int old, out int newVersion);
                        AddToEventLog(EventSource.SystemAgent, EventCode.DbRecreated, "Перестворення БД з перейменуванням наявної.");
                        Initialize();
                        result = true;
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Recreates the database like the overload above, but uses the given certificate for both
        /// the terminal id in the old file's name and a new database key taken from its serial
        /// number. When no certificate or description is given, the installed terminal certificate
        /// and a default description are used.
        /// </summary>
        public bool RecreateDb(X509Certificate2 certificate = null, string eventDescr = null)
        {
            bool result = false;

            lock (_recreateLocker)
            {
                lock (_locker)
                {
                    if (Exists)
                    {
                        Uninitialize();
                        Connection.Close();
                        _connection = null;
                        // Resolved only after the connection has been closed, so the certificate
                        // lookup happens inside both locks.
                        certificate = certificate ?? Certificates.GetTerminalCertificate();
                        eventDescr = eventDescr ?? "Перестворення БД.";
                        int terminalId = Certificates.GetTerminalID(certificate);
                        string newDbName = Path.Combine(_dirName, $"{Path.GetFileNameWithoutExtension(TerminalDbLayer.FileName)}_{terminalId}_{DateTime.Now.ToString("dd.MM.yyyy_HH-mm-ss")}_old.db");

                        File.Move(_fullName, newDbName);
                        Create();
                        // The stored password field is replaced before SetPassword, so the new
                        // file is keyed from this certificate's serial number, and later uses of
                        // _cryptoDatabasePassword get the new key.
                        _cryptoDatabasePassword = AES.GetEncryptDatabaseKey(certificate.SerialNumber);
                        SetPassword(_cryptoDatabasePassword, _standartConnectionString);
                        UpdateDbStructure(out int old, out int newVersion);
                        AddToEventLog(EventSource.SystemAgent, EventCode.DbRecreated, eventDescr);
                        Initialize();
                        result = true;
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Runs a scalar query through the SQLite error wrapper and returns its value as an int, or
        /// 0 when the query returns no row. Failures surface as SqliteException after a DbDamaged
        /// event has been sent.
        /// </summary>
        private int GetCountByQuery(string query)
        {
            return ExecuteWithExceptionHandler(() =>
            {
                var result = 0;
                using (var cmd = new SQLiteCommand(query, Connection))
                {
                    var obj = cmd.ExecuteScalar();
                    // ExecuteScalar returns null only when there is no row; any other value goes
                    // through Convert.ToInt32.
                    if (obj != null)
                    {
                        result = Convert.ToInt32(obj);
                    }
                }

                return result;
            });
        }

        /// <summary>
        /// Runs an action and catches only SQLiteException; every other exception passes through
        /// unchanged. The failure is sent at once as a DbDamaged event and then rethrown as
        /// SqliteException with the original as its inner exception. Unlike the generic overload,
        /// this one does not raise DbError.
        /// </summary>
        private void ExecuteWithExceptionHandler(Action action)
        {
            try
            {
                action();
            }
            catch (SQLiteException ex)
            {
                // The name of the error code is added in parentheses only when the numeric code
                // parses into SQLiteErrorCode; otherwise only the number is shown.
                bool isKnownCode = ex.ErrorCode.ToString().TryParseEnum(out SQLiteErrorCode errorCode);
                // Line breaks in the message are replaced with spaces so the event text stays on
                // one line, in the form "SQLiteErrorCode: <code> (<name>). <message>".
                EventManager.AddToEventLogAndForceSend(EventSource.SystemAgent, EventCode.DbDamaged, $"SQLiteErrorCode: {ex.ErrorCode}{(isKnownCode ? $" ({errorCode})" : string.Empty)}. {ex.Message.Replace(Environment.NewLine, " ")}");
                throw new SqliteException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Works like the void overload but returns the result of func. On a SQLiteException it
        /// also raises DbError with the parsed code, the raw code and the message, after the event
        /// has been sent and before the exception is rethrown.
        /// </summary>
        private T ExecuteWithExceptionHandler<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (SQLiteException ex)
            {
                bool isParseOfSqliteErrorCode =
                    ex.ErrorCode.ToString().TryParseEnum(out SQLiteErrorCode sqliteEnum);

                EventManager.AddToEventLogAndForceSend(EventSource.SystemAgent, EventCode.DbDamaged,
                    $"SQLiteErrorCode: {ex.ErrorCode}" +
                    $"{(isParseOfSqliteErrorCode ? $" ({sqliteEnum})" : string.Empty)}. " +
                    $"{ex.Message.Replace(Environment.NewLine, " ")}");

                // The null-conditional call skips the event when no handler is attached.
                // sqliteEnum is passed even when parsing failed, so handlers should rely on the
                // raw ErrorCode in that case.
                DbError?.Invoke(this, new DbErrorArgs(sqliteEnum, ex.ErrorCode, ex.Message));
                throw new SqliteException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns true when a simple read of the schema table succeeds on the current Connection.
        /// Any exception, such as a wrong key or an unreadable file, returns false instead of being
        /// thrown.
        /// </summary>
        private bool CheckConnection()
        {
            try
            {
                using (var cmd = new SQLiteCommand(Connection))
                {
                    cmd.CommandText = "SELECT name FROM main.sqlite_master WHERE type = 'table'";
                    // ExecuteNonQuery is used only to make SQLite prepare and run the statement;
                    // the table names it returns are not read.
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the OnNeedSearchPos flag in the after-start storage and saves the storage. Any
        /// exception is logged and not rethrown, so a failure here never stops the caller.
        /// </summary>
        private void AfterCreate()
        {
            try
            {
                // Settings are read before the flag is written, so if reading them throws, the
                // flag is neither set nor saved.
                var st = SettingsManager.Settings.DeviceSettings.UsePosTerminal;
                StorageManager.Storage.AfterStart.SetValue("OnNeedSearchPos", true);
                // Saving straight after SetValue keeps the new flag from living only in memory.
                StorageManager.Save();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
