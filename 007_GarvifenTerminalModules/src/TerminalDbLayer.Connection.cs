/*
 * Manages the terminal's local SQLite database file: where it lives, creating it from an embedded
 * template, encrypting it with a key derived from the terminal certificate's serial number, and
 * keeping one shared, lazily opened connection for the query methods. The constructor runs
 * CreateAndConnect, which chooses between creating, testing or encrypting the file depending on
 * whether the file and a certificate exist. If encryption setup throws SqliteCryptoExeption, it
 * falls back to Recreate, which backs up the old file. Each successful password change rebuilds
 * _connectionString so later connections open with the new key. The same class also reads and
 * writes service-menu users and time-limited UI resource overrides. Writes and lifecycle
 * operations are serialized on _locker, while the connection getter uses its own two locks.
 */
using Interfaces.Repository;
using LocalStorage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Utilities;
using Garvifen.BusinessObjects.Bills;
using Garvifen.BusinessObjects.Details;
using Garvifen.BusinessObjects.Payouts;
using Garvifen.BusinessObjects.User;
using Interfaces.DB;
using Interfaces.Exceptions;
using System.Security.Cryptography.X509Certificates;
using Garvifen.BusinessObjects.Certificates;
using Garvifen.Terminal.Modules.Helper;
using Interfaces.DB.Events;
using System.Data;
using Interfaces.Event;
using System.Data.SQLite;
using Garvifen.BusinessObjects.UiResources;
using SettingsConfig;
using System.Data.Common;
using log4net;
using log4net.Appender;
using Interfaces;
using Garvifen.BusinessObjects.Enums;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer : ITerminalDbLayer
    {
        #region Поля

        private int _detailsDictionaryCountOfAddedRecordsInMigration = 25;

        /// <summary>
        /// Stays empty when no terminal certificate is loaded; otherwise holds the key that
        /// AES.GetEncryptDatabaseKey derives from a certificate serial number, and the same value
        /// is embedded in _connectionString.
        /// </summary>
        private string _cryptoDatabasePassword = string.Empty;
        /// <summary>
        /// _recreateLocker and _connectionLocker are taken, in that order, only by the Connection
        /// getter around lazy creation of the shared connection; _locker is a separate monitor that
        /// serializes writes, Create, Recreate and the password changes.
        /// </summary>
        private readonly object _connectionLocker = new object();
        private readonly object _recreateLocker = new object();
        private readonly object _locker = new object();
        /// <summary>
        /// Maps the two bill move types listed here to the event codes used for a successful move;
        /// other move types have no entry.
        /// </summary>
        protected readonly Dictionary<BillMoveType, EventCode> BillMoveTypesToSendToEventLog = new Dictionary<BillMoveType, EventCode>
        {
            {BillMoveType.BillMoveTypeStorage, EventCode.MoveDomalBillsFromStorageErrorToBufferSuccess},
            {BillMoveType.BillMoveTypeRejectBox, EventCode.MoveRejectedBillsFromRejectBoxToBufferSuccess}
        };
        /// <summary>
        /// Field initializers run before the constructor body, so this service must already be
        /// registered with DependencyManager when TerminalDbLayer is constructed.
        /// </summary>
        private readonly IServicesCacheManager ServicesCacheManager = DependencyManager.Resolve<IServicesCacheManager>();
        private readonly int[] RatingSubTypeRequiredConfig = new[] { 2 };
        public event EventHandler<DbErrorArgs> DbError;
        #endregion

        #region Методы

        /// <summary>
        /// EventManager, StorageManager and SettingsManager each resolve their service from
        /// DependencyManager on first access and cache it in a backing field, so later reads reuse
        /// that instance.
        /// </summary>
        private IDBEventManager EventManager
        {
            get { return _eventManager ?? (_eventManager = DependencyManager.Resolve<IDBEventManager>()); }
        }

        protected StorageManager StorageManager
        {
            get { return _storageManager ?? (_storageManager = DependencyManager.Resolve<StorageManager>()); }
        }

        protected SettingsManager SettingsManager
        {
            get { return _settingsManager ?? (_settingsManager = DependencyManager.Resolve<SettingsManager>()); }
        }

        /// <summary>
        /// Returns the enabled overrides whose period touches today or tomorrow, loading each row's
        /// Multimedia through GetMultimedia while this reader is still open. No matching rows gives
        /// an empty list, not null. Unlike the write methods, this read does not take _locker.
        /// </summary>
        public IEnumerable<UiResource> GetOverrideResources()
        {
            List<UiResource> overrideResources = new List<UiResource>();

            // SQLite's DATE() is the current UTC date, so a row starting tomorrow or ending today
            // still matches, while one that ended yesterday or starts the day after tomorrow does
            // not.
            const string resourcesQuery = "SELECT * FROM KIOSK_UI_RESOURCES_OVERRIDES WHERE is_enabled AND time_from <= DATE(DATE(), '+1 day') AND time_to >= DATE()";

            using (var cmd = new SQLiteCommand(resourcesQuery, Connection))
            using (var reader = cmd.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Read once so the same id fills MultimediaId and drives the GetMultimedia
                        // lookup.
                        int multimediaId = reader.SafeValue<int>("multimedia_id");
                        var res = new UiResource
                        {
                            Id = reader.SafeValue<int>("resource_id"),
                            Key = reader.SafeValue<string>("resource_key"),
                            MultimediaId = multimediaId,
                            Multimedia = GetMultimedia(multimediaId),
                            TimeFrom = reader.SafeValue<DateTime?>("time_from"),
                            TimeTo = reader.SafeValue<DateTime?>("time_to"),
                            SkinName = reader.SafeValue<string>("skin_name")
                        };
                        overrideResources.Add(res);
                    }
                }
            }

            return overrideResources;
        }

        /// <summary>
        /// Upserts each override and forces is_enabled to true, so this is also how rows hidden by
        /// ClearOverrideResources come back. REPLACE deletes any existing row that clashes on a
        /// unique constraint of the table and inserts a new one, so columns not listed here take
        /// their defaults again. An SQLiteException is logged and not rethrown, leaving the
        /// transaction uncommitted; any other exception reaches the caller.
        /// </summary>
        public void UpdateOverrideResources(IEnumerable<UiResource> overrideResources)
        {
            lock (_locker)
            {
                try
                {
                    SQLiteTransaction transaction;
                    using (transaction = Connection.BeginTransaction())
                    {
                        const string query =
                            "REPLACE INTO KIOSK_UI_RESOURCES_OVERRIDES (resource_key, multimedia_id, time_from, time_to, is_enabled, skin_name) VALUES(@key, @multimedia_id, @time_from, @time_to, @is_enabled, @skin_name)";

                        foreach (var overrideResource in overrideResources)
                        {
                            using (var cmd = new SQLiteCommand(query, Connection))
                            {
                                cmd.Parameters.Add("@key", DbType.String);
                                cmd.Parameters["@key"].Value = overrideResource.Key;

                                cmd.Parameters.Add("@multimedia_id", DbType.Int32);
                                cmd.Parameters["@multimedia_id"].Value = overrideResource.MultimediaId;

                                cmd.Parameters.Add("@time_from", DbType.Date);
                                cmd.Parameters["@time_from"].Value = overrideResource.TimeFrom;

                                cmd.Parameters.Add("@time_to", DbType.Date);
                                cmd.Parameters["@time_to"].Value = overrideResource.TimeTo;

                                cmd.Parameters.Add("@is_enabled", DbType.Boolean);
                                cmd.Parameters["@is_enabled"].Value = true;

                                cmd.Parameters.Add("@skin_name", DbType.String);
                                cmd.Parameters["@skin_name"].Value = overrideResource.SkinName;

                                cmd.ExecuteNonQuery();
                            }
                        }

                        transaction.CheckAndCommit();
                    }
                }
                catch (SQLiteException e)
                {
                    Logger.FatalFormat("Помилка при оновленні ресусів UI. {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Disables every override instead of deleting it, so GetOverrideResources returns nothing
        /// until UpdateOverrideResources re-enables rows. The rows and their periods stay in the
        /// table.
        /// </summary>
        public void ClearOverrideResources()
        {
            lock (_locker)
            {
                const string query = "UPDATE KIOSK_UI_RESOURCES_OVERRIDES SET is_enabled = 0";

                using (var cmd = new SQLiteCommand(query, Connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }


        #region user

        /// <summary>
        /// Both sides of the password comparison are upper-cased (upper() in SQL, ToUpper here), so
        /// a hex digest matches regardless of case. Returns null when either argument is null or
        /// empty or when no row matches; if several rows match, only the first one read is used.
        /// </summary>
        public User GetUser(string login, string passwordMD5)
        {
            lock (_locker)
            {
                User user = null;

                if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(passwordMD5))
                {
                    var query = "SELECT * FROM USERS WHERE user_login = @user_login AND upper(user_pass_servicemenu) = @user_pass_servicemenu";

                    using (var cmd = new SQLiteCommand(query, Connection))
                    {
                        cmd.Parameters.Add("@user_login", DbType.String);
                        cmd.Parameters["@user_login"].Value = login;

                        cmd.Parameters.Add("@user_pass_servicemenu", DbType.String);
                        cmd.Parameters["@user_pass_servicemenu"].Value = passwordMD5.ToUpper(); ;
                        
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                user = new User
                                {
                                    UserID = reader.SafeValue<int>("user_id"),
                                    UserName = reader.SafeValue<string>("user_name"),
                                    UserLogin = reader.GetString(reader.GetOrdinal("user_login")),
                                    UserPassword = reader.GetString(reader.GetOrdinal("user_pass_servicemenu")),
                                    UserMail = reader.SafeValue<string>("user_mail"),
                                    UserGroupProfileId = reader.SafeValue<int?>("user_group_profile_id"),
                                    // NULL всегда отправлять на эл.почту
                                    NeedToSendEncashmentCheckToEmail = reader.SafeValue<bool?>("need_to_send_encashment_check_to_email") ?? true,
                                    UserRoleId = reader.SafeValue<int?>("user_role_id")
                                };
                            }
                        }
                    }
                }

                return user;
            }
        }

        /// <summary>
        /// Обновляем список пользователей в сервисном меню
        /// </summary>
        /// <param name="users">список пользователей для заполнения БД</param>

        public void UpdateUsers(List<User> users)
        {
             lock (_locker)
            {

            // A null list leaves the table untouched. An empty list clears it, because the delete
            // below runs before any insert.
            if (users == null)
            {
                return;
            }

            const string query = "INSERT INTO USERS (user_id, user_name, user_login, user_pass_servicemenu, user_mail,user_group_profile_id, need_to_send_encashment_check_to_email, user_role_id) " +
                                  "VALUES (@user_id, @user_name, @user_login, @user_pass_servicemenu, @user_mail, @user_group_profile_id, @need_to_send_encashment_check_to_email, @user_role_id)";

                // The delete and all inserts share one transaction, so the table is replaced as a
                // whole. If any insert throws, the exception leaves the using block before the
                // commit, and disposing the transaction rolls it back, keeping the old users.
                using (var transaction = Connection.BeginTransaction())
                {
                    using (var deleteCmd = new SQLiteCommand("DELETE FROM USERS", Connection, transaction))
                        deleteCmd.ExecuteNonQuery();

                    foreach (User user in users)
                     {

                        using (var command = new SQLiteCommand(query, Connection, transaction))
                        {
                            command.Parameters.Add("@user_id", DbType.Int32);
                            command.Parameters["@user_id"].Value = user.UserID;

                            command.Parameters.Add("@user_name", DbType.String);
                            // An empty user name is stored as NULL rather than an empty string;
                            // login and password are written exactly as given.
                            command.Parameters["@user_name"].Value = string.IsNullOrEmpty(user.UserName) ? (object)DBNull.Value : user.UserName;

                            command.Parameters.Add("@user_login", DbType.String);
                            command.Parameters["@user_login"].Value = user.UserLogin;

                            command.Parameters.Add("@user_pass_servicemenu", DbType.String);
                            command.Parameters["@user_pass_servicemenu"].Value = user.UserPassword;

                            command.Parameters.Add("@user_group_profile_id", DbType.Int32);
                            command.Parameters["@user_group_profile_id"].Value = user.UserGroupProfileId.HasValue ? (object)user.UserGroupProfileId.Value : (object)DBNull.Value;

                            // AddWithValue infers the parameter type from the value, unlike the
                            // explicit DbType given for the earlier parameters.
                            command.Parameters.AddWithValue("@user_mail", user.UserMail);

                            command.Parameters.AddWithValue("@need_to_send_encashment_check_to_email", user.NeedToSendEncashmentCheckToEmail.HasValue ? (object)user.NeedToSendEncashmentCheckToEmail.Value : (object)DBNull.Value);

                            command.Parameters.AddWithValue("@user_role_id", user.UserRoleId.HasValue ? (object)user.UserRoleId.Value : (object)DBNull.Value);

                            command.ExecuteNonQuery();
                        }

                    }

                    transaction.CheckAndCommit();
                }
            }
        }

        /// <summary>
        /// Свойство возвращающее кол-во пользователей в БД
        /// </summary>
        public int ServiceUsersCount
        {
            // Any failure is logged and reported as 0, so 0 means either no users or a table that
            // could not be read.
            get
            {
                try
                {
                    const string query = "SELECT count(1) FROM USERS";

                    using (var cmd = new SQLiteCommand(query, Connection))
                        return Convert.ToInt32(cmd.ExecuteScalar());
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns the is_only_survey flag of the survey profile for the given user group. It is
        /// null when no profile row matches, because ExecuteScalar then gives null. It is false
        /// whenever the query or the cast throws, so a failure looks the same as a stored false.
        /// </summary>
        public bool? IsOnlySurvey(int? userGroupId)
        {
            try
            {
                const string query = "SELECT is_only_survey FROM survey_profiles where user_group_profile_id = @user_group_profile_id";

                using (var cmd = new SQLiteCommand(query, Connection))
                {
                    cmd.Parameters.AddWithValue("user_group_profile_id", userGroupId);
                    return (bool?)cmd.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Sets the e-mail flag for one user inside its own transaction. An unknown userId updates
        /// no row and raises nothing, and every exception, SQLite errors included, is logged and
        /// swallowed.
        /// </summary>
        public void UpdateNeedToSendEncashmentCheckToEmailByUserId(int userId, bool needTоSendEncashmentCheckToEmail)
        {
            try
            {
                lock (_locker)
                {
                    SQLiteTransaction transaction;
                    using (transaction = Connection.BeginTransaction())
                    {

                        const string query = @"UPDATE USERS 
                    SET need_to_send_encashment_check_to_email = @need_to_send_encashment_check_to_email 
                    WHERE user_id = @user_id";

                        using (var command = new SQLiteCommand(query, Connection))
                        {
                            command.Parameters.Add("@user_id", DbType.Int32);
                            command.Parameters["@user_id"].Value = userId;

                            command.Parameters.Add("@need_to_send_encashment_check_to_email", DbType.Boolean);
                            command.Parameters["@need_to_send_encashment_check_to_email"].Value =
                                needTоSendEncashmentCheckToEmail;

                            command.ExecuteNonQuery();
                        }

                        transaction.CheckAndCommit();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }
        #endregion

        /// <summary>
        /// Lazily opens the single shared connection with the current _connectionString, repeating
        /// the null check inside the inner lock. If construction or Open throws, the error is
        /// logged, not thrown, so callers may get null or a connection that is not open. Once a
        /// non-null instance is stored, it is returned as is until code that disposes it also
        /// resets _connection to null.
        /// </summary>
        protected SQLiteConnection Connection
        {
            get
            {
                lock (_recreateLocker)
                {
                    if (_connection != null)
                        return _connection;

                    lock (_connectionLocker)
                    {
                        if (_connection != null)
                            return _connection;

                        try
                        {
                           _connection = new SQLiteConnection(_connectionString);
                            _connection.Open();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex.Message);
                        }

                        return _connection;
                    }
                }
            }
        }
        #endregion

        #region Конструкторы

        public TerminalDbLayer()
        {
            // The database lives under the system drive's root, in ProjectName\Database; where
            // there is no system directory (Mono on Linux), under the temporary folder.
            var dbFolderName = Environment.SystemDirectory.Length > 0 ? Path.GetPathRoot(Environment.SystemDirectory) : Path.GetTempPath();
            // _dirName is the root chosen above plus ProjectName and Database, and _fullName adds
            // FileName; every later file operation, backups included, is based on these two
            // fields.
            _dirName = Path.Combine(Path.Combine(dbFolderName, ProjectName), "Database");
            _fullName = Path.Combine(_dirName, FileName);
            
            // A SqliteCryptoExeption escaping CreateAndConnect, such as one from SetPassword when
            // neither the keyed nor the password-less string can open the file, leads to Recreate.
            // Any other exception only sets HasError, and its event-log entry is written only when
            // a terminal certificate is loaded.
            try
            {
                CreateAndConnect();
                AddToEventLog(EventSource.TerminalDbLayer, EventCode.InitializeTerminalDbLayerModuleSuccess, null);
            }
            catch (SqliteCryptoExeption ex)
            {
                Logger.Error(ex.Message, ex);
                Logger.Info("Не удалось подключиться и установить пароль на бд. Возможно мошенничество. БД будет пересоздана.");
                Recreate();
                AddToEventLog(EventSource.TerminalDbLayer, EventCode.BdChRecreate, "БД будет пересоздана.");
            }
            catch (Exception ex)
            {
                HasError = true;
                if (Certificates.GetTerminalCertificate() != null)
                    AddToEventLog(EventSource.TerminalDbLayer, EventCode.InitializeTerminalDbLayerModuleError, ex.Message);
            }
        }

        /// <summary>
        /// Returns at once if already initialized. Builds two connection strings for the same file:
        /// _standartConnectionString without a password and _connectionString with the
        /// certificate-derived one. With an existing file and no certificate, it only tests a
        /// password-less open. With an existing file and a certificate, it runs the integrity check
        /// and, when that returns true, rekeys with the current string, retrying from the
        /// password-less string on SqliteCryptoExeption. A missing file is created from the
        /// template and, with a certificate, encrypted from the password-less string.
        /// </summary>
        private void CreateAndConnect()
        {
            bool withoutCert = false;
            
            if (IsInitialized)
                return;
            Logger.Info("Инициализация модуля...");

            Logger.Info("Проверка существования БД...");
            X509Certificate2 cert = Certificates.GetTerminalCertificate();

            if (cert == null)
            {
                Logger.Info("Сертификат для терминала не загружен");
                withoutCert = true;
            }
            else
            {
                // The key depends only on the certificate's serial number, so a certificate with
                // another serial yields a different key and requires one of the ChangePassword
                // overloads.
                _cryptoDatabasePassword = AES.GetEncryptDatabaseKey(cert.SerialNumber);
            }
            // FailIfMissing makes opening throw instead of creating an empty file, which is why
            // Create must write the template before any connection to a new database is opened.
            _standartConnectionString = $"Data Source={_fullName};PRAGMA cache_size={Settings.DbCachePages};FailIfMissing=True";
            _connectionString = $"Data Source={_fullName};PRAGMA cache_size={Settings.DbCachePages};FailIfMissing=True;Password={_cryptoDatabasePassword}";

            if (Exists)
            {
                Logger.Info("БД существует");
                // Without a certificate the password is empty, so only a password-less open is
                // checked; a failure is logged and initialization still completes.
                if (withoutCert)
                {
                    try
                    {
                        ConnectWithoutPassword();
                    }
                    catch (SqliteCryptoExeption ex)
                    {
                        Logger.Error(ex.Message, ex);
                    }                    
                }
                else
                {
                    try
                    {
                        if (IntegrityCheckAndRecreateIfDamaged(withoutCert))
                            SetPassword(_cryptoDatabasePassword, _connectionString);
                    }
                    catch (SqliteCryptoExeption ex)
                    {
                        Logger.Error(ex.Message, ex);
                        Logger.InfoFormat("Попытка подключения к бд со стандартной строкой подключения");
                        // Covers a file that is not encrypted yet: it is opened without a password
                        // and given the certificate-derived key. A failure here is not caught, so
                        // it reaches the constructor, which recreates the database.
                        SetPassword(_cryptoDatabasePassword, _standartConnectionString);
                        Logger.InfoFormat("Подключение со стандартной строкой успешно.");
                    }
                }
            }
            else
            {
                Logger.Info("Создание новой БД...");

                // Create writes the template unencrypted, so with a certificate it is opened
                // password-less and encrypted at once; without one it stays unencrypted.
                Create();
                if (!withoutCert)
                {
                    Logger.InfoFormat("Попытка подключения к бд со стандартной строкой подключения");
                    SetPassword(_cryptoDatabasePassword, _standartConnectionString);
                    Logger.InfoFormat("Подключение со стандартной строкой успешно.");
                }

                Logger.Info("Новая БД создана");
                AddToEventLog(EventSource.TerminalDbLayer, EventCode.ChNoFoundBdCreateNew, "БД не було знайдено, створена нова БД.");
            }

            IsInitialized = true;
            Logger.Info("Инициализация модуля выполнена");
        }

        /// <summary>
        /// Checks that the file can be opened and its schema read with no password, using a
        /// throwaway connection that leaves the shared one untouched. An SQLite error, such as one
        /// from a file that needs a password, becomes SqliteCryptoExeption; anything else is logged
        /// and wrapped in a plain Exception.
        /// </summary>
        private void ConnectWithoutPassword()
        {
            Logger.InfoFormat("Проверка  соединения с БД без пароля");
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection(_standartConnectionString))
                {
                    connection.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(connection))
                    {
                        cmd.CommandText = "SELECT name FROM main.sqlite_master WHERE type = 'table'";
                        // Running the statement makes SQLite read the schema, which is enough to
                        // fail on a file it cannot read; the returned names are not used.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                throw new SqliteCryptoExeption("Не удалось подключиться к базе данных без пароля.", ex);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                throw new Exception("Произошла непредвиденная ошибка.", ex);
            }

            Logger.InfoFormat("Соединение успешно.");
        }

        /// <summary>
        /// Opens a separate connection with conString, which must match the file's current state
        /// (the password-less string for an unencrypted file, the keyed one otherwise), and rekeys
        /// it to password. _connectionString is rebuilt and the event logged only after the rekey
        /// succeeds. SQLite errors become SqliteCryptoExeption and other errors are wrapped in a
        /// plain Exception.
        /// </summary>
        private void SetPassword(string password,string conString)
        {
            Logger.InfoFormat("Установка пароля на БД");
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection(conString))
                {
                    connection.Open();
                    connection.ChangePassword(password);
                }
                _connectionString = $"Data Source={_fullName};PRAGMA cache_size={Settings.DbCachePages};FailIfMissing=True;Password={password}";
                // The cipher salts the file anew on every rekey, so a connection opened before it
                // can no longer read the file; the next access opens a new one.
                if (_connection != null)
                {
                    _connection.Dispose();
                    _connection = null;
                }
            }
            catch (SQLiteException ex)
            {
                throw new SqliteCryptoExeption("Не удалось установить пароль на БД.", ex);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                throw new Exception("Произошла непредвиденная ошибка.", ex);
            }
            AddToEventLog(EventSource.TerminalDbLayer, EventCode.BdSetPassword, null);

            Logger.InfoFormat("Пароль на БД установлен");
        }

        #endregion

        #region IInitializable

        public Garvifen.BusinessObjects.Enums.InitializePriority InitPriority
        {
            get { return Garvifen.BusinessObjects.Enums.InitializePriority.Asap; }
        }

        /// <summary>
        /// Does no work and always reports success; the database is set up in the constructor, and
        /// Recreate calls this after rebuilding with no further effect.
        /// </summary>
        public bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// Does nothing unless CreateAndConnect finished. Reading Connection here opens a
        /// connection if none is held, which is then disposed right away together with the ADO.NET
        /// log appenders. Errors are logged, and IsInitialized is cleared either way, so
        /// CreateAndConnect can run again.
        /// </summary>
        public void Uninitialize()
        {
            if (!IsInitialized)
                return;
            Logger.Info("Деинициализация модуля...");

            try
            {
    
                if (Connection != null)
                {
                    Connection.Dispose();
                    _connection = null;
                    CloseLog4NetDbAppenders();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }

            IsInitialized = false;
            Logger.Info("Деинициализация модуля выполнена");
        }

        /// <summary>
        /// Matches only appenders whose runtime type is exactly AdoNetAppender; subclasses fail the
        /// type comparison and stay open.
        /// </summary>
        private static void CloseLog4NetDbAppenders()
        {
            var logTables =
                log4net.LogManager.GetRepository()
                    .GetAppenders()
                    .Where(x => x.GetType() == typeof (AdoNetAppender));

            foreach (var logTable in logTables)
            {
                logTable.Close();
            }
        }


        #endregion

        #region IDBManager

        public bool HasError
        {
            get; set;
        }

        public string ErrorMessage
        {
            get; set;
        }

        public bool IsInitialized
        {
            get;
            private set;
        }

        /// <summary>
        /// VACUUM rebuilds the database file to drop free pages. Failures are logged and rethrown
        /// as a plain Exception that carries only the message, not the original exception.
        /// </summary>
        public void Vacuum()
        {
            try
            {
                Logger.Debug("Сжатие локальной БД...");
                using (var cmd = new SQLiteCommand("VACUUM", Connection))
                {
                    cmd.ExecuteNonQuery();
                }
                Logger.Debug("Локальная БД сжата");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Checks only that the file is present, not that it opens or has the expected schema.
        /// </summary>
        public bool Exists
        {
            get { return File.Exists(_fullName); }
        }

        
        /// <summary>
        /// Writes the embedded terminaldb template over any existing file (FileMode.Create
        /// truncates it), then calls AfterCreate. The folder is marked hidden and system only when
        /// it is newly created; the file is marked every time. Only bytes are written and no
        /// connection is opened, so the result stays unencrypted until SetPassword runs.
        /// </summary>
        public void Create()
        {
            lock (_locker)
            {

                if (!Directory.Exists(_dirName))
                {
                    var folder = Directory.CreateDirectory(_dirName);
                    folder.Attributes |= FileAttributes.System | FileAttributes.Hidden;
                }

                using (var fileStream = new FileStream(_fullName, FileMode.Create, FileAccess.ReadWrite))
                using (var binaryWriter = new BinaryWriter(fileStream))
                    binaryWriter.Write(Properties.Resources.terminaldb);

                var fileInfo = new FileInfo(_fullName);
                fileInfo.Attributes |= FileAttributes.System | FileAttributes.Hidden;

                AfterCreate();
            }
        }

        /// <summary>
        /// Uninitialize drops the shared connection if the module was initialized. The following
        /// Connection read returns the current connection or opens a fresh one on the old file, and
        /// Close releases it before the file is moved. After Create, the same connection object is
        /// reopened, and unless withoutCert is set, the new file is encrypted from the
        /// password-less string, which disposes that connection again.
        /// </summary>
        public void Recreate(bool withoutCert=false)
        {
            
            lock (_locker)
            {
                Uninitialize();
                Connection.Close();
                if (File.Exists(_fullName))
                {
                    // The backup sits in a Backup folder beside the database and is named FileName
                    // followed by the local time as _dd-MM-yyyy_HH-mm-ss and .bak, so successive
                    // recreations keep separate copies.
                    string backupFolder = Path.Combine(Path.GetDirectoryName(_fullName), "Backup");
                    Directory.CreateDirectory(backupFolder);
                    var newPath = Path.Combine(backupFolder, FileName + DateTime.Now.ToString("_dd-MM-yyyy_HH-mm-ss") + ".bak");
                    File.Move(_fullName, newPath);
                }

                Create();
                Connection.Open();

                if (!withoutCert)
                    SetPassword(_cryptoDatabasePassword, _standartConnectionString);


                AddToEventLog(EventSource.TerminalDbLayer, EventCode.ChNoFoundBdCreateNew, "Перестворення БД");

                Initialize();
            }
        }

        /// <summary>
        /// Проверяет возможность подключения к БД, создает исключение в случае проблем
        /// </summary>
        public void TestConnection()
        {
            // Reading Connection may itself try to open a connection. The check then throws
            // SQLiteException if none was created or it is not Open, which is how an open failure
            // the getter only logged reaches callers.
            lock (_locker)
            {
                if (Connection == null || Connection.State != ConnectionState.Open)
                    throw new SQLiteException("SQLite Connection is not established");
            }
        }



        /// <summary>
        /// Смена пароля при смене серийника
        /// </summary>
        /// <param name="serial">старый серийник</param>
        /// <param name="cert">новый сертификат</param>
        public void ChangePassword(string serial, X509Certificate2 cert)
        {
            lock (_locker)
            {
                // If the current key fails, the method reconnects with the key derived from the
                // old serial. If that also fails, RecreateDb rebuilds the database for the new
                // certificate and the method returns. Otherwise the open connection is rekeyed to
                // the new certificate's key, and _connectionString is rebuilt to match.
                try
                {
                    // попробовать подключиться со старым паролем
                    if (!CheckConnection())
                    {
                        // если не установилось, то пересоздавать бд не нужно, нужно только сменить пароль.
                        if (Connection != null)
                        {
                            Connection.Dispose();
                            _connection = null;
                        }

                        // The old serial is upper-cased with the invariant culture before the key
                        // is derived, so the key does not depend on the case in which the caller
                        // passes it.
                        _cryptoDatabasePassword = AES.GetEncryptDatabaseKey(serial.ToUpperInvariant());
                        _connectionString =
                            $"Data Source={_fullName};PRAGMA cache_size={Settings.DbCachePages};FailIfMissing=True;Password={_cryptoDatabasePassword}";

                        _connection = new SQLiteConnection(_connectionString);
                        _connection.Open();

                        if (!CheckConnection())
                        {
                            Logger.Warn("Не вдалося підключитися до БД для зміни пароля, БД буде перестворено.");
                            RecreateDb(cert, "Перестворення БД при заміні пароля.");
                            return;
                        }
                    }

                    //переустановка пароля на новый
                    _cryptoDatabasePassword = AES.GetEncryptDatabaseKey(cert.SerialNumber);
                    _connection.ChangePassword(_cryptoDatabasePassword);
                    _connectionString =
                            $"Data Source={_fullName};PRAGMA cache_size={Settings.DbCachePages};FailIfMissing=True;Password={_cryptoDatabasePassword}";
                }
                catch (SqliteCryptoExeption ex)
                {
                    // Crypto and SQLite errors both leave as SqliteCryptoExeption; this method
                    // itself does not recreate the database in these cases.
                    throw new SqliteCryptoExeption(
                        "Не удалось подключиться и изменить пароль на бд. Возможно мошенничество. База данных будет пересоздана.",
                        ex);
                }
                catch (SQLiteException ex)
                {
                    throw new SqliteCryptoExeption("Не удалось изменить пароль на БД.", ex);
                }
                catch (Exception ex)
                {
                    // Other failures are only logged; the password and connection string may
                    // then be out of step.
                    Logger.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Replaces the shared connection with a new one opened with the existing
        /// _connectionString, rekeys it to the key derived from cert, and rebuilds
        /// _connectionString only after the rekey succeeds. Unlike the two-argument overload, there
        /// is no fallback to an old serial and no recreation. SQLite errors become
        /// SqliteCryptoExeption, and other errors are only logged.
        /// </summary>
        public void ChangePassword(X509Certificate2 cert)
        {
            lock (_locker)
            {
                try
                {
                    if (Connection != null)
                    {
                        Connection.Dispose();
                        _connection = null;
                    }

                    // Opening with the current string works only while _connectionString still
                    // matches the file's actual key.
                    _connection = new SQLiteConnection(_connectionString);
                    _connection.Open();

                    //переустановка пароля на новый
                    _cryptoDatabasePassword = AES.GetEncryptDatabaseKey(cert.SerialNumber);
                    _connection.ChangePassword(_cryptoDatabasePassword);
                    _connectionString =
                            $"Data Source={_fullName};PRAGMA cache_size={Settings.DbCachePages};FailIfMissing=True;Password={_cryptoDatabasePassword}";
                }
                catch (SqliteCryptoExeption ex)
                {
                    throw new SqliteCryptoExeption(
                        "Не удалось подключиться и изменить пароль на бд. Возможно мошенничество. База данных будет пересоздана.",
                        ex);
                }
                catch (SQLiteException ex)
                {
                    throw new SqliteCryptoExeption("Не удалось изменить пароль на БД.", ex);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                }
            }
        }
        #endregion
        
    }
}
