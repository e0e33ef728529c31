/*
 * Reads and rewrites language strings, payment method types, log entries and multimedia records in
 * the terminal's SQLite database through the shared Connection. Language rows live in
 * LANGUAGES_DICTONARY and are written in three kinds: standard rows replaced as a whole by
 * UpdateLanguages, and per-button and per-service rows replaced by UpdateButtonLanguage and
 * UpdateServiceLanguage. The button and service writers either join a transaction passed in by the
 * caller or open, commit and dispose their own, and they take _locker in both cases.
 * FillLanguageDictionary reads the stored values back and splits them on the bracket markers Tag,
 * Content and Text into a nested dictionary. Multimedia methods load rows singly, in bulk or by id
 * list, delete rows no service or button refers to, and write items with delete-then-replace
 * inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Xml.Serialization;

using log4net;

using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Service;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Garvifen.Terminal.Modules.Helper;
using Garvifen.BusinessObjects.Kiosk;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        /// <summary>
        /// Returns null when the language has no rows at all, otherwise a dictionary keyed by
        /// lang_dict_id, then by section name "Text", "Tag" or "Content", then by lang_serv_id.
        /// Each row always adds a Text entry, while Tag and Content entries appear only when their
        /// markers are present. A later row with the same dict id and service key overwrites the
        /// earlier one, so the ORDER BY decides which value wins.
        /// </summary>
        public Dictionary<int, Dictionary<string, Dictionary<int, string>>> FillLanguageDictionary(int langId)
        {
            var languageDict = new Dictionary<int, Dictionary<string, Dictionary<int, string>>>();

            var query =
                "SELECT " + DbValueHelper.QueryForSafeReading("lang", "lang_dict_id", "lang_serv_id", "value") + @"
                FROM    LANGUAGES_DICTONARY AS lang
                WHERE   lang.[lang_id] = @lang_id" + " ORDER BY " + DbValueHelper.QueryForSafeOrderBy("lang", "lang_dict_id");

            using (var command = new SQLiteCommand(query, Connection))
            {
                command.Parameters.Add("@lang_id", DbType.Int32);
                command.Parameters["@lang_id"].Value = langId;

                using (var reader = command.ExecuteReader())
                {
                    // A language without rows yields null rather than an empty dictionary, so
                    // callers must check for null.
                    if (!reader.HasRows)
                    {
                        return null;
                    }

                    while (reader.Read())
                    {
                        var dictId = DbValueHelper.SafeValue<int>(reader, "lang_dict_id");
                        var servId = DbValueHelper.SafeValue<int?>(reader, "lang_serv_id");

                        // A NULL value becomes an empty string, so the marker checks below never
                        // see null and such a row stores an empty Text.
                        var finalValue = DbValueHelper.SafeValue<string>(reader, "value") ?? string.Empty;

                        string langTag = null;
                        // The tag runs from one character past "[Tag" (the four marker characters
                        // plus one separator) up to the next "]". The whole block is then cut out,
                        // which is 4 + 1 + tag length + 1 = subIndex + 6 characters. For
                        // "[Tag:abc][Text:Hi]" this gives mainIndex 0, subString "abc][Text:Hi]",
                        // subIndex 3, langTag "abc", and leaves "[Text:Hi]".
                        if (finalValue.Contains("[Tag"))
                        {
                            var mainIndex = finalValue.IndexOf("[Tag", StringComparison.Ordinal);
                            var subString = finalValue.Substring(mainIndex + 5);
                            // With no closing "]" the -1 is raised to 0, so the tag is empty and
                            // only six characters are removed. The marker must also be followed by
                            // at least one character, because Substring past the end of the string
                            // throws.
                            var subIndex = Math.Max(0,subString.IndexOf("]", StringComparison.Ordinal));
                            langTag = subString.Substring(0, Math.Max(0,subIndex));
                            finalValue = finalValue.Remove(mainIndex, subIndex + 6);
                        }

                        string content = null;
                        // Content follows the same scheme with the eight-character "[Content" plus
                        // one separator, hence the offsets 9 and subIndex + 10. For
                        // "[Content:v1]x" the content is "v1" and "x" remains.
                        if (finalValue.Contains("[Content"))
                        {
                            var mainIndex = finalValue.IndexOf("[Content", StringComparison.Ordinal);
                            var subString = finalValue.Substring(mainIndex + 9);
                            var subIndex = Math.Max(0, subString.IndexOf("]", StringComparison.Ordinal));
                            content = subString.Substring(0, subIndex);
                            finalValue = finalValue.Remove(mainIndex, subIndex + 10);
                        }

                        string langText;
                        // The text is taken from six characters past "[Text" up to the first "]"
                        // after it, and anything before the marker or after that bracket is
                        // dropped. For "[Text:Hello]" the value is cut to "Hello]", "]" is found
                        // at 5, and langText becomes "Hello". Without the marker, whatever is left
                        // after the Tag and Content blocks are removed is used as the text
                        // unchanged.
                        if (finalValue.Contains("[Text"))
                        {
                            var mainIndex = finalValue.IndexOf("[Text", StringComparison.Ordinal);
                            finalValue = finalValue.Substring(mainIndex + 6);
                            mainIndex = Math.Max(0, finalValue.IndexOf("]", StringComparison.Ordinal));
                            langText = finalValue.Substring(0, mainIndex);
                        }
                        else
                        {
                            langText = finalValue;
                        }

                        // A row without a service id is stored under key 0, so it shares a slot
                        // with a row whose service id really is 0.
                        var key = servId ?? default(int);

                        if (!languageDict.ContainsKey(dictId))
                        {
                            languageDict[dictId] = new Dictionary<string, Dictionary<int, string>>();
                        }

                        if (!languageDict[dictId].ContainsKey("Text"))
                        {
                            languageDict[dictId]["Text"] = new Dictionary<int, string>();
                        }

                        // Text is written for every row, even when empty, so every dict id present
                        // in the result has a "Text" section.
                        languageDict[dictId]["Text"][key] = langText;

                        if (langTag != null)
                        {
                            if (!languageDict[dictId].ContainsKey("Tag"))
                            {
                                languageDict[dictId]["Tag"] = new Dictionary<int, string>();
                            }

                            languageDict[dictId]["Tag"][key] = langTag;
                        }

                        if (content != null)
                        {
                            if (!languageDict[dictId].ContainsKey("Content"))
                            {
                                languageDict[dictId]["Content"] = new Dictionary<int, string>();
                            }

                            languageDict[dictId]["Content"][key] = content;
                        }
                    }
                }

                return languageDict;
            }
        }

        /// <summary>
        /// Replaces the standard language rows with the given list inside one transaction under
        /// _locker. The old rows are deleted first, then the new ones are inserted. On an
        /// SQLiteException the transaction is rolled back, a fatal entry is logged and the
        /// exception is rethrown, so callers still see the failure.
        /// </summary>
        public void UpdateLanguages(List<ServicePageLangParam> languages)
        {
            lock (_locker)
            {
                SQLiteTransaction transaction = null;

                try
                {
                    transaction = Connection.BeginTransaction();

                    // Only rows with no service-param, button or service link are deleted, so
                    // texts written by UpdateButtonLanguage and UpdateServiceLanguage survive this
                    // refresh.
                    const string cleanQuery =
                        "DELETE FROM LANGUAGES_DICTONARY WHERE languages_dictonary.[lang_serv_id] is NULL AND languages_dictonary.[lang_button_id] is NULL AND languages_dictonary.[serv_id] is NULL";

                    using (var cleanCommand = new SQLiteCommand(cleanQuery, Connection))
                    {
                        cleanCommand.ExecuteNonQuery();
                    }

                    // Only language id, dict id and value are inserted; the link columns are left
                    // out of the statement.
                    var insertQuery =
                        $"INSERT INTO {TbLanguagesDictonary.TableName} ({TbLanguagesDictonary.LangIdField}, {TbLanguagesDictonary.LangDictIdField}, {TbLanguagesDictonary.ValueField}) " +
                        $@"VALUES(@{TbLanguagesDictonary.LangIdField}, @{TbLanguagesDictonary.LangDictIdField}, @{TbLanguagesDictonary.ValueField})";

                    // A new command is built for each item. An empty list leaves only the deletion
                    // in effect, which clears the standard rows.
                    foreach (var language in languages)
                    {
                        using (var insertCommand = new SQLiteCommand(insertQuery, Connection))
                        {
                            insertCommand.Parameters.Add(
                                $"@{TbLanguagesDictonary.LangIdField}",
                                DbType.Int32);
                            insertCommand.Parameters[$"@{TbLanguagesDictonary.LangIdField}"].Value =
                                language.LangID;

                            insertCommand.Parameters.Add(
                                $"@{TbLanguagesDictonary.LangDictIdField}",
                                DbType.Int32);
                            insertCommand.Parameters[$"@{TbLanguagesDictonary.LangDictIdField}"].Value =
                                language.LangDictID;

                            insertCommand.Parameters.Add(
                                $"@{TbLanguagesDictonary.ValueField}",
                                DbType.String);
                            insertCommand.Parameters[$"@{TbLanguagesDictonary.ValueField}"].Value =
                                language.Value;

                            insertCommand.ExecuteNonQuery();
                        }
                    }

                    transaction.CheckAndCommit();

                }
                catch (SQLiteException e)
                {
                    // Only SQLite errors reach this rollback. Any other exception skips it and
                    // goes straight to the finally block.
                    transaction?.CheckAndRollback();
                    Logger.FatalFormat("ошибка при обновлении стандартных языков. {0}", e.Message);
                    throw;
                }
                finally
                {
                    transaction?.Dispose();
                }
            }
        }

        /// <summary>
        /// Does nothing when language is null. Otherwise it replaces every language row of the
        /// button with three fresh rows. When the caller supplies a transaction, this method
        /// neither commits, rolls back nor disposes it, so the caller owns the outcome; _locker is
        /// taken in both cases.
        /// </summary>
        public void UpdateButtonLanguage(int buttonId, ServiceLanguageDictionaryParam language, SQLiteTransaction transaction = null)
        {
            if (language == null)
            {
                return;
            }

            lock (_locker)
            {
                // Ownership is recorded before the variable is reassigned below. Every commit,
                // rollback and dispose decision later in the method depends on this flag.
                bool createTransaction = transaction == null;

                try
                {
                    transaction = transaction ?? Connection.BeginTransaction();

                    // Every row of the button is removed regardless of language or dict id, so old
                    // rows never mix with the three new ones.
                    var deleteQuery =
                        $"DELETE FROM {TbLanguagesDictonary.TableName} WHERE {TbLanguagesDictonary.LangButtonIdField} = @{TbLanguagesDictonary.LangButtonIdField}";

                    using (var deleteCommand = new SQLiteCommand(deleteQuery, Connection))
                    {
                        deleteCommand.Parameters.Add(
                            $"@{TbLanguagesDictonary.LangButtonIdField}",
                            DbType.Int32);
                        deleteCommand.Parameters[
                            $"@{TbLanguagesDictonary.LangButtonIdField}"].Value = buttonId;
                        deleteCommand.ExecuteNonQuery();
                    }

                    var insertQuery =
                        $"INSERT INTO {TbLanguagesDictonary.TableName} ({TbLanguagesDictonary.LangIdField}, " +
                        $"{TbLanguagesDictonary.LangDictIdField}, {TbLanguagesDictonary.ValueField}, {TbLanguagesDictonary.LangButtonIdField}) " +
                        $@"VALUES(@{TbLanguagesDictonary.LangIdField}, @{TbLanguagesDictonary.LangDictIdField}, " +
                        $"@{TbLanguagesDictonary.ValueField}, @{TbLanguagesDictonary.LangButtonIdField})";

                    // Language ids are paired by position with UaLanguage, RuLanguage and
                    // EnLanguage, so both arrays must keep the same length and order. For example,
                    // i = 1 writes language id 2 with RuLanguage.
                    var languageIds = new[] {1, 2, 3};
                    var languages = new[] {language.UaLanguage, language.RuLanguage, language.EnLanguage};

                    for (var i = 0; i < languageIds.Length; i++)
                    {
                        using (var insertCommand = new SQLiteCommand(insertQuery, Connection))
                        {
                            insertCommand.Parameters.Add(
                                    $"@{TbLanguagesDictonary.LangIdField}",
                                    DbType.Int32).Value =
                                languageIds[i];
                            // All three rows share the same dict id taken from
                            // language.LanguageId; only the language id and the value change per
                            // row.
                            insertCommand.Parameters.Add(
                                    $"@{TbLanguagesDictonary.LangDictIdField}",
                                    DbType.Int32).Value =
                                language.LanguageId;
                            insertCommand.Parameters.Add(
                                    $"@{TbLanguagesDictonary.ValueField}",
                                    DbType.String).Value =
                                languages[i];
                            insertCommand.Parameters.Add(
                                    $"@{TbLanguagesDictonary.LangButtonIdField}",
                                    DbType.Int32).Value =
                                buttonId;

                            insertCommand.ExecuteNonQuery();
                        }
                    }

                    // The method commits only a transaction it opened itself; a caller's
                    // transaction stays open for the caller to commit.
                    if (createTransaction)
                    {
                        transaction.CheckAndCommit();
                    }

                }
                catch (SQLiteException e)
                {
                    // A caller's transaction is not rolled back here. It is left to the caller,
                    // who receives the rethrown exception.
                    if (createTransaction && transaction != null)
                    {
                        transaction.CheckAndRollback();
                    }

                    Logger.FatalFormat("ошибка при обновлении стандартных языков. {0}", e.Message);
                    throw;
                }
                finally
                {
                    if (createTransaction)
                    {
                        transaction?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Works like UpdateButtonLanguage, with the same null check, transaction ownership and
        /// fixed 1/2/3 language pairing, but keys the delete and the inserts on serv_id instead of
        /// the button column.
        /// </summary>
        public void UpdateServiceLanguage(int serviceId, ServiceLanguageDictionaryParam language, SQLiteTransaction transaction = null)
        {
            if (language == null)
            {
                return;
            }

            lock (_locker)
            {
                var createTransaction = transaction == null;

                try
                {
                    transaction = transaction ?? Connection.BeginTransaction();

                    // Every row carrying this service id is deleted before the three replacements
                    // are written.
                    var deleteQuery =
                        $"DELETE FROM {TbLanguagesDictonary.TableName} WHERE {TbLanguagesDictonary.ServIdField} = @{TbLanguagesDictonary.ServIdField}";

                    using (var deleteCommand = new SQLiteCommand(deleteQuery, Connection))
                    {
                        deleteCommand.Parameters.Add($"@{TbLanguagesDictonary.ServIdField}", DbType.Int32);
                        deleteCommand.Parameters[$"@{TbLanguagesDictonary.ServIdField}"].Value = serviceId;
                        deleteCommand.ExecuteNonQuery();
                    }

                    var insertQuery =
                        $"INSERT INTO {TbLanguagesDictonary.TableName} ({TbLanguagesDictonary.LangIdField}, {TbLanguagesDictonary.LangDictIdField}, " +
                        $"{TbLanguagesDictonary.ValueField}, {TbLanguagesDictonary.ServIdField}) " +
                        $@"VALUES(@{TbLanguagesDictonary.LangIdField}, @{TbLanguagesDictonary.LangDictIdField}, @{TbLanguagesDictonary.ValueField}, @{TbLanguagesDictonary.ServIdField})";

                    // Same positional pairing of language ids and texts as for buttons: id 1 with
                    // UaLanguage, 2 with RuLanguage, 3 with EnLanguage.
                    var languageIds = new[] { 1, 2, 3 };
                    var languages = new[] { language.UaLanguage, language.RuLanguage, language.EnLanguage };

                    for (var i = 0; i < languageIds.Length; i++)
                    {
                        using (var insertCommand = new SQLiteCommand(insertQuery, Connection))
                        {
                            insertCommand.Parameters.Add(
                                $"@{TbLanguagesDictonary.LangIdField}",
                                DbType.Int32).Value = languageIds[i];
                            insertCommand.Parameters.Add(
                                $"@{TbLanguagesDictonary.LangDictIdField}",
                                DbType.Int32).Value = language.LanguageId;
                            insertCommand.Parameters.Add(
                                $"@{TbLanguagesDictonary.ValueField}",
                                DbType.String).Value = languages[i];
                            insertCommand.Parameters.Add(
                                $"@{TbLanguagesDictonary.ServIdField}",
                                DbType.Int32).Value = serviceId;

                            insertCommand.ExecuteNonQuery();
                        }
                    }

                    if (createTransaction)
                    {
                        transaction.CheckAndCommit();
                    }

                }
                catch (SQLiteException e)
                {
                    if (createTransaction && transaction != null)
                    {
                        transaction.CheckAndRollback();
                    }

                    Logger.FatalFormat("ошибка при обновлении стандартных языков. {0}", e.Message);
                    throw;
                }
                finally
                {
                    // Если транзакция открыта этим методом, то закрываем её
                    if (createTransaction)
                    {
                        transaction?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a language id by its name. It returns 0 when no row matches, so 0 doubles as
        /// "not found". If several rows share the name, only the first one read is used.
        /// </summary>
        public int GetLanguageId(string name)
        {
            var id = 0;

            var query =
                $"SELECT " + DbValueHelper.QueryForSafeReading("lang", TbLanguages.LangIdField) + $@"
                FROM    {TbLanguages.TableName} AS lang 
                WHERE   lang.[{TbLanguages.LanguageField}] = @{TbLanguages.LanguageField}";

            using (var command = new SQLiteCommand(query, Connection))
            {
                command.Parameters.Add($"@{TbLanguages.LanguageField}", DbType.String);
                command.Parameters[$"@{TbLanguages.LanguageField}"].Value = name;

                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        id = DbValueHelper.SafeValue<int>(reader,TbLanguages.LangIdField);
                    }

                    return id;
                }
            }
        }

        /// <summary>
        /// Counts LANGUAGES_DICTONARY rows whose lang_serv_id is null, which is a row count, not a
        /// count of distinct languages. It returns 0 if the query yields no row.
        /// </summary>
        public int LanguagesCount
        {
            get
            {
                var count = 0;

                const string query = "SELECT COUNT(*) as count FROM LANGUAGES_DICTONARY WHERE lang_serv_id is null";

                using (var command = new SQLiteCommand(query, Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            count = DbValueHelper.SafeValue<int>(reader, "count");
                        }
                    }

                    return count;
                }
            }
        }

        /// <summary>
        /// Replaces the whole PAYMENT_METHOD_TYPES table in one transaction and returns the number
        /// of inserted rows. A null list still clears the table and returns 0. Any exception is
        /// logged and turned into 0, so a 0 result cannot tell a failure from an empty input.
        /// </summary>
        public int UpdatePaymentMethodTypes(IList<PaymentMethodType> paymentMethodTypes)
        {
            try
            {
                return this.ExecuteWithExceptionHandler(() =>
                {
                    using (var transaction = Connection.BeginTransaction())
                    {
                        // The delete runs before the null check, so passing null empties the
                        // table.
                        using (var clearCommand = new SQLiteCommand("DELETE FROM [PAYMENT_METHOD_TYPES]", Connection, transaction))
                        {
                            clearCommand.ExecuteNonQuery();
                        }

                        var updateCount = 0;

                        if (paymentMethodTypes != null)
                        {
                            // A single command is reused for every item, and the parameters are
                            // set again for each item in the loop.
                            using (var updateCommand = new SQLiteCommand(
                            $@"INSERT INTO [PAYMENT_METHOD_TYPES] ({ColumnPaymentMethodTypes.PayMethodId}, 
                             {ColumnPaymentMethodTypes.PayMethodTypeId}, 
                             {ColumnPaymentMethodTypes.IsPaymentMethodVerified}) 
                             VALUES(@{ColumnPaymentMethodTypes.PayMethodId}, 
                             @{ColumnPaymentMethodTypes.PayMethodTypeId}, 
                             @{ColumnPaymentMethodTypes.IsPaymentMethodVerified});", Connection, transaction))
                            {
                                foreach (var paymentMethodType in paymentMethodTypes)
                                {
                                    updateCommand.Parameters.AddWithValue($"@{ColumnPaymentMethodTypes.PayMethodId}", paymentMethodType.PayMethodId);
                                    updateCommand.Parameters.AddWithValue($"@{ColumnPaymentMethodTypes.PayMethodTypeId}", paymentMethodType.PayMethodTypeId);
                                    updateCommand.Parameters.AddWithValue($"@{ColumnPaymentMethodTypes.IsPaymentMethodVerified}", paymentMethodType.IsPaymentMethodVerified);

                                    // The affected-row counts are summed; for example, three items
                                    // inserting one row each return 3.
                                    updateCount += updateCommand.ExecuteNonQuery();
                                }
                            }
                        }

                        // The commit follows all inserts. If an exception occurs before it, the
                        // using block disposes the transaction without committing it.
                        transaction.CheckAndCommit();

                        return updateCount;
                    }
                });

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return 0;
            }
        }

        /// <summary>
        /// Maps every row of PAYMENT_METHOD_TYPES to a PaymentMethodType by column name and returns
        /// an empty list when the table is empty.
        /// </summary>
        public IList<PaymentMethodType> GetPaymentMethodTypes()
        {
            return this.ExecuteWithExceptionHandler(() =>
            {
                var paymentMethodTypes = new List<PaymentMethodType>();
                var query = $@"SELECT * FROM [PAYMENT_METHOD_TYPES]";

                using (var command = new SQLiteCommand(query, Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var paymentMethodType = new PaymentMethodType()
                            {
                                PayMethodId = DbValueHelper.SafeValue<int>(reader, ColumnPaymentMethodTypes.PayMethodId),
                                PayMethodTypeId = DbValueHelper.SafeValue<int>(reader, ColumnPaymentMethodTypes.PayMethodTypeId),
                                IsPaymentMethodVerified = DbValueHelper.SafeValue<bool>(reader, ColumnPaymentMethodTypes.IsPaymentMethodVerified),
                            };

                            paymentMethodTypes.Add(paymentMethodType);
                        }
                    }
                }

                return paymentMethodTypes;
            });
        }

        /// <summary>
        /// The id is stored as a kiosk property in its string form.
        /// </summary>
        public void UpdatePosPaymentMethodId(int posPaymentMethodId)
        {
            UpdateKioskProperty(KioskPropertyKeys.kioskPosPaymentMethodId.ToString(), posPaymentMethodId.ToString(), false);
        }

        /// <summary>
        /// Counts the rows in PAYMENT_METHOD_TYPES. A null scalar result becomes 0, and any
        /// exception is logged and also reported as 0.
        /// </summary>
        public int PaymentMethodsCount
        {
            get
            {
                try
                {
                    return this.ExecuteWithExceptionHandler(() =>
                    {
                        using (var command = new SQLiteCommand("SELECT COUNT(*) as Count FROM[PAYMENT_METHOD_TYPES]", Connection))
                        {
                            var result = command.ExecuteScalar().SafeObjValue<int?>();
                            return result ?? 0;
                        }
                    });
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Deletes log rows dated strictly before `from`; an entry stamped exactly at `from` is
        /// kept. Runs under _locker.
        /// </summary>
        public void DeleteLogsEntry(DateTime from)
        {
            lock (_locker)
            {
                const string query =
                    "DELETE FROM LOG WHERE (date < @time_occured)";

                using (var command = new SQLiteCommand(query, Connection))
                {
                    command.Parameters.Add("@time_occured", DbType.DateTime);
                    command.Parameters["@time_occured"].Value = from;

                    command.ExecuteNonQuery();
                }
            }
        }

        #region Медиа

        /// <summary>
        /// Loads every MULTIMEDIA row without filtering and returns an empty list when the table is
        /// empty.
        /// </summary>
        public List<Multimedia> GetMultimedias()
        {
            var multimedias = new List<Multimedia>();

            const string query = "select m.* from multimedia as m";

            using (var command = new SQLiteCommand(query, Connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new Multimedia
                        {
                            MultimediaId = DbValueHelper.SafeValue<decimal>(reader, "multimedia_id"),
                            MultimediaTypeId = DbValueHelper.SafeValue<decimal>(reader, "multimedia_type_id"),
                            MultimediaCatalog = DbValueHelper.SafeValue<string>(reader, "multimedia_catalog"),
                            MultimediaName = DbValueHelper.SafeValue<string>(reader, "multimedia_name"),
                            MultimediaMd5 = DbValueHelper.SafeValue<string>(reader, "multimedia_md5")
                        };

                        multimedias.Add(item);
                    }

                    return multimedias;
                }
            }
        }

        /// <summary>
        /// The explicit decimal-to-int cast drops the fraction, so 12.9 becomes 12. A value outside
        /// the int range throws OverflowException.
        /// </summary>
        public Multimedia GetMultimedia(decimal id)
        {
            //С переходом на базу битовых масок допустим децимал, преобразуем его в инт для текущей обработки
            return GetMultimedia((int)id);
        }

        /// <summary>
        /// Deletes every multimedia row that no type-3 service param and no button image refers to.
        /// The delete runs in its own transaction under _locker.
        /// </summary>
        public void DeleteMultimedia()
        {
            lock (_locker)
            {
                using (var transaction = Connection.BeginTransaction())
                {
                    // The IS NOT NULL filters matter: SQL NOT IN against a list containing NULL
                    // evaluates to NULL for every row. Without them, a single null reference would
                    // make the statement delete nothing.
                    var query =
                        @"delete FROM MULTIMEDIA WHERE multimedia_id not in (SELECT s.number_value FROM SERVICE_PARAMS S 
                                         WHERE s.page_param_type = 3 AND s.number_value IS NOT NULL) 
                                         and multimedia_id not in (select univarsal_image from SERVICES_BUTTONS WHERE univarsal_image IS NOT NULL)";

                    using (var command = new SQLiteCommand(query, Connection, transaction))
                    {
                        command.ExecuteNonQuery();
                    }

                    transaction.CheckAndCommit();
                }
            }
        }

        /// <summary>
        /// Returns null when no row matches the id, otherwise the first row read.
        /// </summary>
        public Multimedia GetMultimedia(int id)
        {
            var query =
                $"SELECT " + DbValueHelper.QueryForSafeReading("m", "multimedia_id", "multimedia_type_id", "multimedia_catalog", 
                    "multimedia_md5", "multimedia_name") +
                $@"  FROM    MULTIMEDIA AS m WHERE   m.multimedia_id=@multimedia_id";

            using (var command = new SQLiteCommand(query, Connection))
            {
                command.Parameters.Add("@multimedia_id", DbType.Int32);
                command.Parameters["@multimedia_id"].Value = id;

                using (var reader = command.ExecuteReader())
                {
                    if (!reader.HasRows)
                    {
                        return null;
                    }

                    reader.Read();

                    // Id and type are read with typed getters instead of SafeValue, so a row needs
                    // non-null values in those two columns; the string columns go through
                    // SafeValue.
                    return new Multimedia
                    {
                        MultimediaId = reader.GetInt32(reader.GetOrdinal("multimedia_id")),
                        MultimediaTypeId = reader.GetDecimal(reader.GetOrdinal("multimedia_type_id")),
                        MultimediaCatalog = DbValueHelper.SafeValue<string>(reader, "multimedia_catalog"),
                        MultimediaMd5 = DbValueHelper.SafeValue<string>(reader, "multimedia_md5"),
                        MultimediaName = DbValueHelper.SafeValue<string>(reader, "multimedia_name")
                    };
                }
            }
        }

        /// <summary>
        /// Sets integrity_data to 0 for every service owning a type-3 param whose number_value
        /// matches no multimedia id. It never sets the flag back to any other value. A param with a
        /// NULL number_value does not match, because NULL NOT IN (...) is NULL. No lock is taken
        /// here.
        /// </summary>
        public void DisableServicesWithBrokenMultimedia()
        {
            var query = $@"  UPDATE SERVICES SET integrity_data = 0 
                    WHERE {TbServices.ServIdField} in
                    (   SELECT  sp.{TbServiceParams.ServIdField} FROM SERVICE_PARAMS sp 
                        WHERE   sp.number_value NOT IN (SELECT m.{TbMultimedia.MultimediaIdField} FROM MULTIMEDIA m) 
                        AND     sp.{TbServiceParams.PageParamTypeField} = 3 
                    )";

            using (var command = new SQLiteCommand(query, Connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Совместный запрос мультимедий
        /// </summary>
        /// <param name="multIds">идентификаторы</param>
        /// <returns></returns>
        public Dictionary<int, Multimedia> GetMultimedias(int[] multIds)
        {
            // Returns an empty dictionary for a null or empty id array. Ids missing from the table
            // are simply absent from the result.
            var multimedias = new Dictionary<int, Multimedia>();

            if (multIds == null || !multIds.Any())
            {
                return multimedias;
            }

            // The integer ids are joined with commas and placed directly inside the IN clause.
            // Repeated ids in the array are harmless, since SQL returns each matching row once.
            var idSet = multIds.AggregatedStringWithSeparator(",");

            var query =
                $"SELECT " + DbValueHelper.QueryForSafeReading("m", "multimedia_id", "multimedia_type_id", "multimedia_catalog", 
                    "multimedia_md5", "multimedia_name") +
                $@"  FROM    MULTIMEDIA AS m
                  WHERE   m.multimedia_id in ({idSet})";

            using (var command = new SQLiteCommand(query, Connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.HasRows)
                    {
                        return multimedias;
                    }

                    while (reader.Read())
                    {
                        var id = DbValueHelper.SafeValue<int>(reader, "multimedia_id");
                        var item = new Multimedia
                        {
                            MultimediaId = id,
                            MultimediaTypeId = DbValueHelper.SafeValue<decimal>(reader, "multimedia_type_id"),
                            MultimediaCatalog = DbValueHelper.SafeValue<string>(reader, "multimedia_catalog"),
                            MultimediaMd5 = DbValueHelper.SafeValue<string>(reader, "multimedia_md5"),
                            MultimediaName = DbValueHelper.SafeValue<string>(reader, "multimedia_name")
                        };

                        // Dictionary.Add throws if the result holds the same multimedia_id twice.
                        multimedias.Add(id, item);
                    }

                    return multimedias;
                }
            }
        }

        /// <summary>
        /// Writes all items inside one transaction and commits only after the last one. Null items
        /// are skipped because the private overload returns false for them. No lock is taken here.
        /// </summary>
        public void UpdateMultimedia<T>(IEnumerable<T> multimedias) where T : IMultimedia
        {
            using (var transaction = Connection.BeginTransaction())
            {
                multimedias.Foreach(m => UpdateMultimedia(m, transaction));

                transaction.CheckAndCommit();
            }
        }

        /// <summary>
        /// Runs inside the caller's transaction. It returns false for a null item and true once
        /// both the delete and the replace have executed.
        /// </summary>
        private bool UpdateMultimedia(IMultimedia mItem, SQLiteTransaction transaction)
        {
            if (mItem == null)
            {
                return false;
            }

            // The row with this id is removed first, so the REPLACE below writes it fresh with all
            // five columns taken from the item.
            using (var command = new SQLiteCommand($@"delete FROM {TbMultimedia.TableName} 
                     WHERE [{TbMultimedia.MultimediaIdField}] = @{TbMultimedia.MultimediaIdField}", Connection, transaction))
            {
                command.Parameters.Add($"@{TbMultimedia.MultimediaIdField}", DbType.Int32);
                command.Parameters[$"@{TbMultimedia.MultimediaIdField}"].Value =
                    mItem.MultimediaId;

                command.ExecuteNonQuery();
            }

            using (var command = new SQLiteCommand(
                $@"REPLACE INTO {TbMultimedia.TableName} ({TbMultimedia.MultimediaIdField}, {TbMultimedia.MultimediaTypeIdField}, 
                    {TbMultimedia.MultimediaCatalogField}, {TbMultimedia.MultimediaMD5Field}, {TbMultimedia.MultimediaNameField}) 
                    VALUES (@{TbMultimedia.MultimediaIdField}, @{TbMultimedia.MultimediaTypeIdField}, 
                    @{TbMultimedia.MultimediaCatalogField}, @{TbMultimedia.MultimediaMD5Field}, @{TbMultimedia.MultimediaNameField})", 
                    Connection, transaction))
            {
                // AddWithValue takes each parameter's type from the item's property values.
                command.Parameters.AddWithValue($"@{TbMultimedia.MultimediaIdField}", mItem.MultimediaId);
                command.Parameters.AddWithValue($"@{TbMultimedia.MultimediaTypeIdField}", mItem.MultimediaTypeId);
                command.Parameters.AddWithValue($"@{TbMultimedia.MultimediaCatalogField}", mItem.MultimediaCatalog);
                command.Parameters.AddWithValue($"@{TbMultimedia.MultimediaMD5Field}", mItem.MultimediaMd5);
                command.Parameters.AddWithValue($"@{TbMultimedia.MultimediaNameField}", mItem.MultimediaName);

                command.ExecuteNonQuery();
            }

            return true;
        }

        #endregion
    }
}
