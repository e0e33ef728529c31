/*
 * Keeps the terminal's SQLite records for three concerns: cash-balance snapshot deduplication, the
 * service cards used to log in to the service menu, and opening and closing cash cassettes. A
 * service card moves through these states: it is saved as pending, listed for sending while its
 * time_sent is empty, and then marked sent. Approved cards are replaced in bulk or upserted one at
 * a time. Sent pending cards are pruned by age, and each user's cards are trimmed to a count. All
 * methods share Connection, and the public ones serialise on _locker. The private snapshot helpers
 * take no lock, so their callers must hold it.
 */
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.CashBalance;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.User;
using Garvifen.Terminal.Modules.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Transactions;
using System.Windows.Forms;

namespace Garvifen.Terminal.Modules
{
	internal partial class TerminalDbLayer : Interfaces.DB.IDBServerAddressManager, Interfaces.DB.IDBAuthorizeManager, Interfaces.DB.IDbAdManager, Interfaces.DB.IDBBillsManager, Interfaces.DB.IDBButtonsManager, Interfaces.DB.IDBCashSnapshotManager, Interfaces.DB.IDBServiceCardManager, Interfaces.DB.IDBCassetteManager, Interfaces.DB.IDBCertificates, Interfaces.DB.IDBKioskDeviceManager, Interfaces.DB.IDBDetailsManager, Interfaces.DB.IDBEventManager, Interfaces.DB.IExecuteQuery, Interfaces.DB.IDBKioskData, Interfaces.DB.IDBKioskLockManager, Interfaces.DB.IDBLanguageManager, Interfaces.DB.IDBPaymentMethodManager, Interfaces.DB.IDBLogsManager, Interfaces.DB.IDBMultimediaManager, Interfaces.DB.IDBPaymentContext, Interfaces.DB.IDBPaymentManager, Interfaces.DB.IDBAdvertisementManager, Interfaces.DB.IDBDispenserManager, Interfaces.DB.IDBPayoutManager, Interfaces.DB.IDBRequestCacheManager, Interfaces.DB.IRestoreDatabasePassword, Interfaces.DB.IDBServiceManager, Interfaces.DB.IDBStatisticManager, Interfaces.DB.IDBSurveyManager, Interfaces.DB.IDBTerminalEvaluations, Interfaces.DB.IDBToDos, Interfaces.DB.IDBTrafficManager, Interfaces.DB.IDBUiResourcesManager, Interfaces.DB.IDBUserManager, ITerminalDbLayer, Interfaces.DB.IDBManager, Interfaces.IInitializable, Interfaces.DB.IDBTerminalDataProvider, Interfaces.DB.IDBKioskEventManager, Interfaces.DB.IDBSettingsConfig
	{
		private void LoadDenominationsForSnapshot(CashBalanceSnapshot snapshot, long snapshotId)
		{
			// Denomination rows belong to a snapshot through snapshot_id, and each row's source
			// column says which of the snapshot's two lists it goes into.
			using (SQLiteCommand sQLiteCommand = new SQLiteCommand("SELECT source, denomination, quantity\r\n                                  FROM DENOMINATION_SNAPSHOTS\r\n                                  WHERE snapshot_id = @snapshot_id;", Connection))
			{
				sQLiteCommand.Parameters.AddWithValue("@snapshot_id", snapshotId);
				using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
				{
					// HasRows is only false when the result set is empty, and in that case Read
					// would also return false, so an empty result adds nothing to either list.
					while (sQLiteDataReader.HasRows && sQLiteDataReader.Read())
					{
						DenominatonSnapshot denomination = new DenominatonSnapshot
						{
							Denomination = DbValueHelper.SafeValue<decimal>(sQLiteDataReader, "denomination"),
							Quantity = DbValueHelper.SafeValue<int>(sQLiteDataReader, "quantity")
						};
						int denominationSourceType = DbValueHelper.SafeValue<int>(sQLiteDataReader, "source");
						// Source 0 fills DBPayoutDenominations and source 1 fills
						// PayoutValidatorDenominations. Rows with any other source are read and
						// then dropped. Both lists on the snapshot must already exist, because the
						// code adds to them without creating them.
						if (denominationSourceType == 0)
						{
							snapshot.DBPayoutDenominations.Add(denomination);
						}
						else if (denominationSourceType == 1)
						{
							snapshot.PayoutValidatorDenominations.Add(denomination);
						}
					}
				}
			}
		}

		private bool CashBalanceSnapshotExists(CashBalanceSnapshot snapshot)
		{
			// IS is used instead of = so that NULL amounts count as equal. With =, a stored NULL
			// db_payout_amount would never match a null DBPayoutAmount. Only the newest matching
			// row is examined, so an older row with matching denominations is not found.
			using (SQLiteCommand sQLiteCommand = new SQLiteCommand("SELECT id\r\n                              FROM CASH_BALANCE_SNAPSHOTS\r\n                              WHERE cassette_id = @cassette_id\r\n                                AND db_stacker_amount IS @db_stacker_amount\r\n                                AND db_payout_amount IS @db_payout_amount\r\n                                AND payout_validator_amount IS @payout_validator_amount\r\n                              ORDER BY id DESC\r\n                              LIMIT 1;", Connection))
			{
				sQLiteCommand.Parameters.AddWithValue("@cassette_id", snapshot.CassetteID);
				sQLiteCommand.Parameters.AddWithValue("@db_stacker_amount", snapshot.DBStackerAmount);
				// A null nullable amount must be sent as DBNull.Value so that the IS comparison
				// above matches stored NULLs.
				sQLiteCommand.Parameters.AddWithValue("@db_payout_amount", (object)snapshot.DBPayoutAmount ?? DBNull.Value);
				sQLiteCommand.Parameters.AddWithValue("@payout_validator_amount", (object)snapshot.PayoutValidatorAmount ?? DBNull.Value);
				sQLiteCommand.Parameters.AddWithValue("@timestamp", snapshot.TimeStamp);
				object obj = sQLiteCommand.ExecuteScalar();
				// ExecuteScalar returns null when no row matches, so the method falls through to
				// return false.
				if (obj != null && obj != DBNull.Value)
				{
					long id = Convert.ToInt64(obj);
					List<DenominatonSnapshot> existingDBPayoutDenoms = new List<DenominatonSnapshot>();
					List<DenominatonSnapshot> existingPayoutValidatorDenoms = new List<DenominatonSnapshot>();
					using (SQLiteCommand sQLiteCommand2 = new SQLiteCommand("SELECT source, denomination, quantity\r\n                                      FROM DENOMINATION_SNAPSHOTS\r\n                                      WHERE snapshot_id = @snapshot_id;", Connection))
					{
						sQLiteCommand2.Parameters.AddWithValue("@snapshot_id", id);
						using (SQLiteDataReader sQLiteDataReader = sQLiteCommand2.ExecuteReader())
						{
							while (sQLiteDataReader.Read())
							{
								DenominatonSnapshot denomination = new DenominatonSnapshot
								{
									Denomination = DbValueHelper.SafeValue<decimal>(sQLiteDataReader, "denomination"),
									Quantity = DbValueHelper.SafeValue<int>(sQLiteDataReader, "quantity")
								};
								int denominationSourceType = DbValueHelper.SafeValue<int>(sQLiteDataReader, "source");
								if (denominationSourceType == 0)
								{
									existingDBPayoutDenoms.Add(denomination);
								}
								else if (denominationSourceType == 1)
								{
									existingPayoutValidatorDenoms.Add(denomination);
								}
							}
						}
					}
					// The amounts already match in SQL, so at this point the row counts as a
					// duplicate only if both denomination lists also match.
					bool areDBPayoutDenomsIdentical = CompareDenoms(existingDBPayoutDenoms, snapshot.DBPayoutDenominations);
					bool arePayoutValidatorDenomsIdentical = CompareDenoms(existingPayoutValidatorDenoms, snapshot.PayoutValidatorDenominations);
					if (areDBPayoutDenomsIdentical && arePayoutValidatorDenomsIdentical)
					{
						// The id of the matched row is written back into the incoming snapshot, so
						// the caller can refer to the stored record instead of inserting a copy.
						snapshot.Id = id;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Check is last snapshot in current cassette has the same summ and denoms
		/// </summary>
		/// <param name="snapshot">New snapshot data</param>
		/// <returns>TRUE - identical record exists</returns>
		private bool LastCashBalanceSnapshotExists(CashBalanceSnapshot snapshot)
		{
			// Fetch the id of last snapshot on current cassette
			using (SQLiteCommand sQLiteCommand = new SQLiteCommand("SELECT id, db_stacker_amount, db_payout_amount, payout_validator_amount\r\n                              FROM CASH_BALANCE_SNAPSHOTS\r\n                              WHERE cassette_id = @cassette_id\r\n                              ORDER BY id DESC\r\n                              LIMIT 1;", Connection))
			{
				// Unlike CashBalanceSnapshotExists, this query does not filter by amount, so only
				// the single newest snapshot of the cassette is ever compared.
				sQLiteCommand.Parameters.AddWithValue("@cassette_id", snapshot.CassetteID);
				using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
				{
					if (sQLiteDataReader.Read())
					{
						long id = DbValueHelper.SafeValue<long>(sQLiteDataReader, "id");
						decimal dbStackerAmount = DbValueHelper.SafeValue<decimal>(sQLiteDataReader, "db_stacker_amount");
						// The payout amounts are read as nullable, so a NULL column becomes null
						// rather than zero.
						decimal? dbPayoutAmount = DbValueHelper.SafeValue<decimal?>(sQLiteDataReader, "db_payout_amount");
						decimal? payoutValidatorAmount = DbValueHelper.SafeValue<decimal?>(sQLiteDataReader, "payout_validator_amount");
						// Lifted decimal? equality treats two nulls as equal and a null against a
						// value as unequal. For example, a stored NULL against an incoming 0 gives
						// false.
						if (dbStackerAmount == snapshot.DBStackerAmount && dbPayoutAmount == snapshot.DBPayoutAmount && payoutValidatorAmount == snapshot.PayoutValidatorAmount)
						{
							List<DenominatonSnapshot> existingDBPayoutDenoms = new List<DenominatonSnapshot>();
							List<DenominatonSnapshot> existingPayoutValidatorDenoms = new List<DenominatonSnapshot>();
							// A second command is run while the first reader is still open on the
							// same connection, in order to load the candidate's denominations.
							using (SQLiteCommand sQLiteCommand2 = new SQLiteCommand("SELECT source, denomination, quantity\r\n                                          FROM DENOMINATION_SNAPSHOTS\r\n                                          WHERE snapshot_id = @snapshot_id;", Connection))
							{
								sQLiteCommand2.Parameters.AddWithValue("@snapshot_id", id);
								using (SQLiteDataReader sQLiteDataReader2 = sQLiteCommand2.ExecuteReader())
								{
									while (sQLiteDataReader2.Read())
									{
										DenominatonSnapshot denomination = new DenominatonSnapshot
										{
											Denomination = DbValueHelper.SafeValue<decimal>(sQLiteDataReader2, "denomination"),
											Quantity = DbValueHelper.SafeValue<int>(sQLiteDataReader2, "quantity")
										};
										int denominationSourceType = DbValueHelper.SafeValue<int>(sQLiteDataReader2, "source");
										if (denominationSourceType == 0)
										{
											existingDBPayoutDenoms.Add(denomination);
										}
										else if (denominationSourceType == 1)
										{
											existingPayoutValidatorDenoms.Add(denomination);
										}
									}
								}
							}
							bool areDBPayoutDenomsIdentical = CompareDenoms(existingDBPayoutDenoms, snapshot.DBPayoutDenominations);
							bool arePayoutValidatorDenomsIdentical = CompareDenoms(existingPayoutValidatorDenoms, snapshot.PayoutValidatorDenominations);
							if (areDBPayoutDenomsIdentical && arePayoutValidatorDenomsIdentical)
							{
								// When both denomination lists match, the existing id is copied
								// into the incoming snapshot, the same way
								// CashBalanceSnapshotExists does it.
								snapshot.Id = id;
								return true;
							}
							return false;
						}
						return false;
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Compare two denominatons for equality
		/// </summary>
		/// <param name="existing">Existing denominations</param>
		/// <param name="incoming">Incoming</param>
		/// <returns>TRUE - denominations are identical</returns>
		private bool CompareDenoms(List<DenominatonSnapshot> existing, List<DenominatonSnapshot> incoming)
		{
			// A null or empty incoming list counts as identical only when nothing is stored for
			// that source. For example, an incoming null against two stored rows gives false.
			if (incoming == null || incoming.Count == 0)
			{
				return existing.Count == 0;
			}
			// The lists must have equal lengths; after that, each incoming entry must have some
			// existing entry with the same denomination and the same quantity.
			if (existing.Count != incoming.Count)
			{
				return false;
			}
			using (List<DenominatonSnapshot>.Enumerator enumerator = incoming.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DenominatonSnapshot source = enumerator.Current;
					// Order is ignored. For example, existing [(50,2),(100,1)] against incoming
					// [(100,1),(50,2)] gives true, while incoming [(100,1),(50,3)] gives false.
					if (!existing.Any((DenominatonSnapshot e) => e.Denomination == source.Denomination && e.Quantity == source.Quantity))
					{
						return false;
					}
				}
			}
			return true;
		}

		public Interfaces.DB.ServiceCardRecord FindServiceCard(string cardHash)
		{
			// A null or empty hash returns null without touching the database.
			if (string.IsNullOrEmpty(cardHash))
			{
				return null;
			}
			lock (_locker)
			{
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand("SELECT * FROM SERVICE_CARDS WHERE card_hash = @card_hash", Connection))
				{
					sQLiteCommand.Parameters.AddWithValue("@card_hash", cardHash);
					using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
					{
						// Only the first row is mapped. If no row matches, the result is null.
						return sQLiteDataReader.Read() ? ReadServiceCard(sQLiteDataReader) : null;
					}
				}
			}
		}

		public User GetServiceCardUser(int userId)
		{
			lock (_locker)
			{
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand("SELECT * FROM USERS WHERE user_id = @user_id", Connection))
				{
					sQLiteCommand.Parameters.AddWithValue("@user_id", userId);
					using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
					{
						// A missing user yields null rather than an exception.
						if (!sQLiteDataReader.Read())
						{
							return null;
						}
						// user_login and user_pass_servicemenu are read directly with GetString
						// instead of through SafeValue, unlike the other columns.
						return new User
						{
							UserID = DbValueHelper.SafeValue<int>(sQLiteDataReader, "user_id"),
							UserName = DbValueHelper.SafeValue<string>(sQLiteDataReader, "user_name"),
							UserLogin = sQLiteDataReader.GetString(sQLiteDataReader.GetOrdinal("user_login")),
							UserPassword = sQLiteDataReader.GetString(sQLiteDataReader.GetOrdinal("user_pass_servicemenu")),
							UserMail = DbValueHelper.SafeValue<string>(sQLiteDataReader, "user_mail"),
							UserGroupProfileId = DbValueHelper.SafeValue<int?>(sQLiteDataReader, "user_group_profile_id"),
							NeedToSendEncashmentCheckToEmail = new bool?(DbValueHelper.SafeValue<bool?>(sQLiteDataReader, "need_to_send_encashment_check_to_email") ?? true),
							UserRoleId = DbValueHelper.SafeValue<int?>(sQLiteDataReader, "user_role_id")
						};
					}
				}
			}
		}

		public void SavePendingServiceCard(Interfaces.DB.ServiceCardRecord card)
		{
			lock (_locker)
			{
				using (SQLiteTransaction sQLiteTransaction = Connection.BeginTransaction())
				{
					// The insert runs without skipIfUnsentPending, so a new pending registration
					// always replaces an existing row that conflicts with it on a unique key.
					InsertServiceCard(card, sQLiteTransaction);
					sQLiteTransaction.CheckAndCommit(true);
				}
			}
		}

		public void ReplaceServiceCards(IList<Interfaces.DB.ServiceCardRecord> cards)
		{
			// A null list leaves the table unchanged. An empty list still removes every approved
			// card.
			if (cards == null)
			{
				return;
			}
			lock (_locker)
			{
				using (SQLiteTransaction sQLiteTransaction = Connection.BeginTransaction())
				{
					// Only approved rows are deleted. Pending cards, whether sent or not, survive
					// the replacement. Because the delete and the inserts share one transaction, a
					// failure part-way leaves the old approved set in place.
					using (SQLiteCommand sQLiteCommand = new SQLiteCommand("DELETE FROM SERVICE_CARDS WHERE approved_at IS NOT NULL", Connection, sQLiteTransaction))
					{
						sQLiteCommand.ExecuteNonQuery();
					}
					foreach (Interfaces.DB.ServiceCardRecord item in cards)
					{
						// With the skip flag set, a card that is still pending and unsent locally
						// is not overwritten. For example, if hash H is pending with time_sent
						// NULL and the incoming list contains H as approved, the local pending row
						// stays as it is.
						InsertServiceCard(item, sQLiteTransaction, skipIfUnsentPending: true);
					}
					sQLiteTransaction.CheckAndCommit(true);
				}
			}
		}

		public void UpsertApprovedServiceCard(Interfaces.DB.ServiceCardRecord card)
		{
			lock (_locker)
			{
				using (SQLiteTransaction sQLiteTransaction = Connection.BeginTransaction())
				{
					// Uses the same rule as ReplaceServiceCards: an approved record is never
					// written over a local pending registration that has not been sent.
					InsertServiceCard(card, sQLiteTransaction, skipIfUnsentPending: true);
					sQLiteTransaction.CheckAndCommit(true);
				}
			}
		}

		public void DeleteExpiredPendingServiceCards(DateTime registeredBeforeUtc)
		{
			lock (_locker)
			{
				// Only pending cards that have already been sent and were registered before the
				// cutoff are removed. Unsent pending cards are kept whatever their age, so they
				// can still be sent.
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand("DELETE FROM SERVICE_CARDS WHERE approved_at IS NULL AND time_sent IS NOT NULL AND registered_at < @registered_before", Connection))
				{
					sQLiteCommand.Parameters.AddWithValue("@registered_before", registeredBeforeUtc);
					sQLiteCommand.ExecuteNonQuery();
				}
			}
		}

		public IList<string> GetApprovedServiceCardRegistrationIds()
		{
			lock (_locker)
			{
				List<string> list = new List<string>();
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand("SELECT registration_id FROM SERVICE_CARDS WHERE approved_at IS NOT NULL", Connection))
				{
					using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
					{
						while (sQLiteDataReader.Read())
						{
							// A NULL registration_id becomes an empty string, so the list has
							// exactly one entry per approved row.
							list.Add(sQLiteDataReader.IsDBNull(0) ? string.Empty : sQLiteDataReader.GetString(0));
						}
					}
				}
				return list;
			}
		}

		/// <summary>
		/// Keeps at most the newest <paramref name="keepCount"/> service cards of the user,
		/// deleting everything else except the card identified by <paramref name="exceptCardHash"/>.
		/// </summary>
		public void TrimServiceCardsOfUser(int userId, string exceptCardHash, int keepCount)
		{
			// A negative keepCount is treated as 0, which deletes every card of the user except
			// exceptCardHash.
			if (keepCount < 0)
			{
				keepCount = 0;
			}
			lock (_locker)
			{
				// In SQLite, LIMIT -1 means no upper bound, so the subquery selects every card
				// after the newest keepCount of them, ordered by registered_at with rowid as the
				// tie-breaker. For example, with cards A to E from newest to oldest, plus the
				// excepted card X, and keep 2, the rows C, D and E are deleted, while A, B and X
				// remain. Pending and approved cards are both counted.
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand("DELETE FROM SERVICE_CARDS WHERE card_hash IN (SELECT card_hash FROM SERVICE_CARDS WHERE user_id = @user_id AND card_hash <> @except ORDER BY registered_at DESC, rowid DESC LIMIT -1 OFFSET @keep)", Connection))
				{
					sQLiteCommand.Parameters.AddWithValue("@user_id", userId);
					// A null exceptCardHash becomes an empty string, so no real card is excluded.
					sQLiteCommand.Parameters.AddWithValue("@except", exceptCardHash ?? string.Empty);
					sQLiteCommand.Parameters.AddWithValue("@keep", keepCount);
					sQLiteCommand.ExecuteNonQuery();
				}
			}
		}

		public string GetServiceCardPepper()
		{
			lock (_locker)
			{
				string text;
				// The pepper is stored in the SECRETS table under PepperSecretName as encrypted
				// Base64 text.
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand("SELECT value FROM SECRETS WHERE name = @name", Connection))
				{
					sQLiteCommand.Parameters.AddWithValue("@name", PepperSecretName);
					text = (sQLiteCommand.ExecuteScalar() as string);
				}
				// Decryption needs the terminal certificate, so a missing certificate or a missing
				// stored value both give null rather than an error.
				if (string.IsNullOrEmpty(text) || Certificates.GetTerminalCertificate() == null)
				{
					return null;
				}
				try
				{
					// A value that cannot be decrypted is logged as a warning and reported as
					// null, so callers treat "absent" and "unreadable" the same way.
					return Certificates.DecryptAesBase64(text, null);
				}
				catch (Exception ex)
				{
					Logger.Warn((object)("Не вдалося розшифрувати ключ хешування карток входу: " + ex.Message));
					return null;
				}
			}
		}

		public bool SetServiceCardPepper(string pepperBase64)
		{
			// Returns false instead of throwing when there is nothing to store or no certificate
			// to encrypt with.
			if (string.IsNullOrEmpty(pepperBase64) || Certificates.GetTerminalCertificate() == null)
			{
				return false;
			}
			string text = Certificates.EncryptAesBase64(pepperBase64, null);
			// The round trip through decryption checks that GetServiceCardPepper will be able to
			// read the value back. If it would not, the method throws before writing, so the
			// previous stored pepper stays untouched.
			if (Certificates.DecryptAesBase64(text, null) != pepperBase64)
			{
				throw new Exception("Не вдалося зашифрувати ключ хешування карток входу.");
			}
			// Encryption happens outside the lock, and only the write itself is serialised.
			lock (_locker)
			{
				// INSERT OR REPLACE overwrites the earlier row with the same name when name is a
				// unique key, so a single pepper is kept.
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand("INSERT OR REPLACE INTO SECRETS (name, value, updated_at) VALUES (@name, @value, @updated_at)", Connection))
				{
					sQLiteCommand.Parameters.AddWithValue("@name", PepperSecretName);
					sQLiteCommand.Parameters.AddWithValue("@value", text);
					sQLiteCommand.Parameters.AddWithValue("@updated_at", DateTime.UtcNow);
					sQLiteCommand.ExecuteNonQuery();
				}
			}
			return true;
		}

		public IList<Interfaces.DB.ServiceCardRecord> GetServiceCardsToSend()
		{
			lock (_locker)
			{
				List<Interfaces.DB.ServiceCardRecord> list = new List<Interfaces.DB.ServiceCardRecord>();
				// Selects the cards that are pending, have not been sent, and have a registration
				// id, oldest first, so they are sent in the order they were registered. Cards
				// without a registration id are never offered.
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand("SELECT * FROM SERVICE_CARDS WHERE approved_at IS NULL AND time_sent IS NULL AND registration_id IS NOT NULL ORDER BY registered_at", Connection))
				{
					using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
					{
						while (sQLiteDataReader.Read())
						{
							list.Add(ReadServiceCard(sQLiteDataReader));
						}
					}
				}
				return list;
			}
		}

		public void MarkServiceCardSent(string cardHash, string registrationId)
		{
			lock (_locker)
			{
				// Both the hash and the registration id must match. If the card was re-registered
				// with a new id after it was listed, nothing is updated and the card is offered
				// again. A null registrationId matches no row, because = NULL is never true in
				// SQL.
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand("UPDATE SERVICE_CARDS SET time_sent = @time_sent WHERE card_hash = @card_hash AND registration_id = @registration_id", Connection))
				{
					sQLiteCommand.Parameters.AddWithValue("@time_sent", DateTime.UtcNow);
					sQLiteCommand.Parameters.AddWithValue("@card_hash", cardHash);
					sQLiteCommand.Parameters.AddWithValue("@registration_id", registrationId);
					sQLiteCommand.ExecuteNonQuery();
				}
			}
		}

		private void InsertServiceCard(Interfaces.DB.ServiceCardRecord card, SQLiteTransaction transaction, bool skipIfUnsentPending = false)
		{
			// The INSERT ... SELECT form is used so that a WHERE clause can be appended. When that
			// clause is false, the SELECT produces no row and nothing is written.
			string text = "INSERT OR REPLACE INTO SERVICE_CARDS (card_hash, pin_hash, pin_salt, user_id, registered_at, approved_at, registration_id, time_sent, is_token) SELECT @card_hash, @pin_hash, @pin_salt, @user_id, @registered_at, @approved_at, @registration_id, @time_sent, @is_token";
			if (skipIfUnsentPending)
			{
				// The guard blocks the write only when a row with the same hash is pending and
				// unsent. A sent pending row or an approved row is still replaced.
				text += " WHERE NOT EXISTS (SELECT 1 FROM SERVICE_CARDS WHERE card_hash = @card_hash AND approved_at IS NULL AND time_sent IS NULL)";
			}
			using (SQLiteCommand sQLiteCommand = new SQLiteCommand(text, Connection, transaction))
			{
				sQLiteCommand.Parameters.AddWithValue("@card_hash", card.CardHash);
				sQLiteCommand.Parameters.AddWithValue("@pin_hash", card.PinHash);
				sQLiteCommand.Parameters.AddWithValue("@pin_salt", card.PinSalt);
				sQLiteCommand.Parameters.AddWithValue("@user_id", card.UserId);
				sQLiteCommand.Parameters.AddWithValue("@registered_at", card.RegisteredAt);
				// Null dates and a null registration id are stored as SQL NULL, which the pending
				// and approved queries in this class rely on.
				sQLiteCommand.Parameters.AddWithValue("@approved_at", card.ApprovedAt.HasValue ? (object)card.ApprovedAt.Value : DBNull.Value);
				sQLiteCommand.Parameters.AddWithValue("@registration_id", (object)card.RegistrationId ?? DBNull.Value);
				sQLiteCommand.Parameters.AddWithValue("@time_sent", card.TimeSent.HasValue ? (object)card.TimeSent.Value : DBNull.Value);
				// is_token is stored as 1 or 0, and ReadServiceCard turns any non-zero value back
				// into true.
				sQLiteCommand.Parameters.AddWithValue("@is_token", card.IsToken != false ? 1 : 0);
				sQLiteCommand.ExecuteNonQuery();
			}
		}

		private static Interfaces.DB.ServiceCardRecord ReadServiceCard(SQLiteDataReader reader)
		{
			// The hashes, the salt, user_id, registered_at and is_token are read without null
			// checks. The three nullable columns go through IsDBNull first.
			return new Interfaces.DB.ServiceCardRecord
			{
				CardHash = reader.GetString(reader.GetOrdinal("card_hash")),
				PinHash = reader.GetString(reader.GetOrdinal("pin_hash")),
				PinSalt = reader.GetString(reader.GetOrdinal("pin_salt")),
				UserId = reader.GetInt32(reader.GetOrdinal("user_id")),
				RegisteredAt = reader.GetDateTime(reader.GetOrdinal("registered_at")),
				ApprovedAt = ReadNullableDate(reader, "approved_at"),
				RegistrationId = (reader.IsDBNull(reader.GetOrdinal("registration_id")) ? null : reader.GetString(reader.GetOrdinal("registration_id"))),
				TimeSent = ReadNullableDate(reader, "time_sent"),
				IsToken = (reader.GetInt32(reader.GetOrdinal("is_token")) != 0)
			};
		}

		private static DateTime? ReadNullableDate(SQLiteDataReader reader, string column)
		{
			int ordinal = reader.GetOrdinal(column);
			// A NULL column gives null instead of the exception that GetDateTime would raise.
			if (!reader.IsDBNull(ordinal))
			{
				return reader.GetDateTime(ordinal);
			}
			return null;
		}

        public long OpenCassette(int capacity, int kioskId)
		{
			return this.ExecuteWithExceptionHandler(() =>
			{
				lock (_locker)
				{
					// The cassette id comes from DispatcherCommon.GetUniqueId for the kiosk, not
					// from an autoincrement, and that same id is returned.
					long uniqueId = DispatcherCommon.GetUniqueId(kioskId, isNewCassette: true);
					// time_removed is left unset here. CloseCassette only closes a row whose
					// time_removed IS NULL.
					using (SQLiteCommand sQLiteCommand = new SQLiteCommand("INSERT INTO CASSETTES (cass_id, capacity) VALUES (@cass_id, @capacity)", Connection))
					{
						sQLiteCommand.Parameters.Add("@cass_id", DbType.Int64);
						sQLiteCommand.Parameters["@cass_id"].Value = uniqueId;
						sQLiteCommand.Parameters.Add("@capacity", DbType.Int32);
						sQLiteCommand.Parameters["@capacity"].Value = capacity;
						sQLiteCommand.ExecuteNonQuery();
					}
					return uniqueId;
				}
			});
		}

		public long CloseCassette(int userId, DateTime dateTime, bool isPartialEncashment = false)
		{
			return this.ExecuteWithExceptionHandler(() =>
			{
				lock (_locker)
				{
					// The cassette to close is taken from LastOpenCassetteId, not passed in, so
					// the caller has no control over which cassette this is.
					long lastOpenCassetteId = LastOpenCassetteId;
					// The time_removed IS NULL condition means a second call does not overwrite
					// the first removal time or user. The id is returned even when no row was
					// updated.
					using (SQLiteCommand sQLiteCommand = new SQLiteCommand("UPDATE CASSETTES SET time_removed = @time, removed_by = @removed_by, is_partial_encashment = @is_partial_encashment WHERE (cass_id = @cass_id AND time_removed IS NULL)", Connection))
					{
						sQLiteCommand.Parameters.Add("@removed_by", DbType.Int32);
						sQLiteCommand.Parameters["@removed_by"].Value = userId;
						sQLiteCommand.Parameters.Add("@cass_id", DbType.Int64);
						sQLiteCommand.Parameters["@cass_id"].Value = lastOpenCassetteId;
						sQLiteCommand.Parameters.Add("@time", DbType.DateTime);
						// Rebuilding the value from its Ticks drops the Kind (the result is
						// Unspecified) but keeps the same clock value.
						sQLiteCommand.Parameters["@time"].Value = new DateTime(dateTime.Ticks);
						sQLiteCommand.Parameters.Add("@is_partial_encashment", DbType.Boolean);
						sQLiteCommand.Parameters["@is_partial_encashment"].Value = isPartialEncashment;
						sQLiteCommand.ExecuteScalar();
					}
					return lastOpenCassetteId;
				}
			});
		}
    }
}
