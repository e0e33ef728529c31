/*
 * Keeps one RSA key pair for signing payments in the certificate database. It generates the pair
 * when it is missing or already sent, uploads its public key to the server, and signs payment
 * snapshots with its private key. GenerateNewKeys creates and self-tests a pair and then calls the
 * private SendPaymentSignKey, which uploads with retries and marks the key sent; SignPayment and
 * the public send methods reuse that sender. Two static ManualResetEvents, shared by all
 * instances, serialize generation and sending, and generation only starts once a running send has
 * finished. Kiosk flags are read once and cached for the life of the process.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using DigitalSignatureProvider.Interfaces;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Event;
using Interfaces.Modules;
using log4net;
using Garvifen.BusinessObjects.Certificates;
using Garvifen.BusinessObjects.Payments;
using Garvifen.Terminal.Modules;
using Polly;
using SettingsConfig;
using Utilities;
using Utilities.ExtensionHelpers;
using CipherWrapperNET;

namespace DigitalSignatureProvider
{
    public class CertificateManager : global::Interfaces.Certificates.ICertificateManager,
                                      global::Interfaces.IServiceChecker
    {
        #region Privates
        /// <summary>
        /// Single-byte code page used to turn the snapshot text and the self-test string into
        /// bytes; changing it changes every hash and so every signature.
        /// </summary>
        private static Encoding _encoding = Encoding.GetEncoding("windows-1251");
        /// <summary>
        /// Signaled means no generation is running; GenerateNewKeys holds it reset for its whole
        /// run, and InGenCertProcess polls it so the public send paths skip sending meanwhile.
        /// </summary>
        private static readonly ManualResetEvent _certEvent = new ManualResetEvent(true);
        /// <summary>
        /// Signaled means no key upload is running; the private SendPaymentSignKey holds it reset
        /// during its retries, and GenerateNewKeys waits on it with no timeout.
        /// </summary>
        private static readonly ManualResetEvent _certSendEvent = new ManualResetEvent(true);

        private IDBCertificates _certificates;
        private IDBEventManager _eventManager;
        private PaymentSignCertificate _paymentCertificate;
        private Settings _settings;
        private readonly ILog Log = LogManager.GetLogger("CertificateManager");
        #endregion

        #region Properties
        /// <summary>
        /// Resolved lazily on first use; a null result is not cached, so the next access resolves
        /// again. The properties below follow the same pattern.
        /// </summary>
        protected IDBCertificates DBCertificates { get { return _certificates ?? (_certificates = DependencyManager.Resolve<IDBCertificates>()); } }

        protected IDBEventManager EventManager { get { return _eventManager ?? (_eventManager = DependencyManager.Resolve<IDBEventManager>()); } }

        protected IConnectionManager ConnectionManager { get { return _connectionManager ?? (_connectionManager = DependencyManager.Resolve<IConnectionManager>()); } }

        protected IDBKioskData DBKioskData { get { return _dBKioskData ?? (_dBKioskData = DependencyManager.Resolve<IDBKioskData>()); } }

        private PaymentSignCertificate PaymentCertificate
        {
            get
            {
                // Cached once a non-null certificate is read; while the database has none, each
                // access queries again, which lets CheckPaymentSignCertificate see a key generated
                // moments earlier.
                return _paymentCertificate ?? (_paymentCertificate = DBCertificates.GetPaymentSignCertificate(null));
            }
        }

        private Settings Settings
        {
            get { return _settings ?? (_settings = DependencyManager.Resolve<SettingsManager>().Settings); }
        }

        protected IConnectionManager _connectionManager;
        protected IDBKioskData _dBKioskData;

        /// <summary>
        /// Логування PaymentSignCertificate
        /// </summary>
        private static bool? _enableLoggingPaymentSnapshot;
        public bool EnableLoggingPaymentSnapshot
        {
            get
            {
                // The nullable static is filled on first access with whether the kiosk property
                // equals "1", so any other value, including a missing one, means false, and later
                // property changes are not seen until restart; the two flags below work the same
                // way.
                return (_enableLoggingPaymentSnapshot ?? (_enableLoggingPaymentSnapshot =
                        DBKioskData.GetKioskProperty(KioskPropertyKeys.EnablePaymentSignLog) == "1")).Value;
            }
        }

        /// <summary>
        /// Перевідправлення ключа підпису після старту
        /// </summary>
        private static bool? _resendPaymentSignCertAfterStart;
        public bool ResendPaymentSignCertAfterStart
        {
            get
            {
                return (_resendPaymentSignCertAfterStart ?? (_resendPaymentSignCertAfterStart =
                        DBKioskData.GetKioskProperty(KioskPropertyKeys.SendPaymentSignKeyAfterStart) == "1")).Value;
            }
        }

        /// <summary>
        /// Додавати серійний номер сертифікату підпису (PaymentSignCertificate) в платіж:
        /// </summary>
        private static bool? _shouldAddSignCertSerialToPayment;
        public bool ShouldAddSignCertSerialToPayment
        {
            get
            {
                return (_shouldAddSignCertSerialToPayment ?? (_shouldAddSignCertSerialToPayment =
                        DBKioskData.GetKioskProperty(KioskPropertyKeys.AddPaymentSignCertSn) == "1")).Value;
            }
        }

        // чи в процесі генерації ключів
        private bool InGenCertProcess { get { return !_certEvent.WaitOne(0); } }
        #endregion

        #region ICertificateManager Implementation
        /// <summary>
        /// Генерація ключів
        /// </summary>
        public void GenerateNewKeys(X509Certificate2 certificate = null, bool throwException = false)
        {
            try
            {
                _certSendEvent.WaitOne(); // чекаємо на відправку ключа, бо не можна генерувати нові ключі, поки не відправлений попередній
                // Waits at most 240 seconds for another generation; the wait result is not
                // checked, so after the timeout this run goes ahead anyway. Reset marks generation
                // as running until the finally block.
                _certEvent.WaitOne(TimeSpan.FromSeconds(240));
                _certEvent.Reset();
                const int retryCount = 3;
                // Polly calls the handler before each retry with attemptNum 1 to 3. With
                // throwException the handler rethrows on attempt 3, so at most three runs happen;
                // without it a fourth run happens and, if it also fails, Polly rethrows. Either
                // way, persistent failure leaves through an exception.
                var pol = Policy
                    .Handle<Exception>()
                    .Retry(retryCount, (ex, attemptNum) =>
                    {
                        if (throwException && attemptNum == retryCount)
                            throw ex;
                        if(attemptNum != retryCount)
                            Log.Warn($"Генерація ключів підпису спроба {attemptNum + 1}...");
                    });
                pol.Execute(() =>
                {
                    // Read fresh, not through the cached property, so each retry sees what the
                    // previous run left, such as a pair deleted by the self-test.
                    var payCertificate = DBCertificates.GetPaymentSignCertificate(null);
                    // A new pair is made only when none exists or the current one was already
                    // sent; an existing unsent pair is reused and just sent below.
                    if (payCertificate == null || payCertificate.TimeSent != null)
                    {
                        byte[] privateKey, publicKey;
                        // If key generation does not report success, nothing is thrown and no
                        // retry happens; payCertificate keeps its earlier value.
                        if (CipherWrapper.GenerateRSAKeys(out privateKey, out publicKey, Settings.PaymentsSettings.PaymentSignKeySize) ==
                            CipherWrapper.CIPHER_SUCCESS)
                        {
                            string privateKeyStr = Convert.ToBase64String(privateKey);
                            string publicKeyStr = Convert.ToBase64String(publicKey);
                            string serialNum = Certificates.GetSerialFromKey(publicKey);
                            DBCertificates.InsertSignCertificate(privateKeyStr, publicKeyStr, serialNum, 1, certificate);
                            payCertificate = DBCertificates.GetPaymentSignCertificate(certificate);
                            // A pair that fails the sign-and-verify round trip is deleted and
                            // payCertificate nulled; the exception below makes Polly rerun the
                            // whole block.
                            if (!CertificateCheck(ref payCertificate))
                            {
                                EventManager.AddToEventLog(EventSource.CryptoKeys, EventCode.CryptoKeysCheckNotExist, null);
                                throw new Exception("Перевірка ключів підпису НЕ успішна.");
                            }
                        }
                    }

                    // Reached for a freshly generated pair and for an unsent one found in the
                    // database. throwException true turns a failed upload into an exception, so
                    // the block is retried; no new pair is made then, because the stored one is
                    // still unsent.
                    if (payCertificate != null && payCertificate.TimeSent == null)
                    {
                        EventManager.AddToEventLog(EventSource.CryptoKeys, EventCode.CryptoKeysCheckExist, null);
                        SendPaymentSignKey(payCertificate, true);
                    }
                });
            }
            finally
            {
                // Released even when an exception escapes, so InGenCertProcess returns to false.
                _certEvent.Set();
            }
        }

        public string SignPayment(Payment payment)
        {
            // Without a key, null is returned and the payment is left unchanged.
            if (PaymentCertificate == null)
                return null;

            // An unsent key is still used for signing: the upload is tried first, but its result
            // only affects the log.
            if (PaymentCertificate.TimeSent == null)
            {
                Log.Warn("Ключ підпису платежу не відправлено на сервер, відправляємо ключ на сервер...");
                var sendResult = SendPaymentSignKey();
                Log.Warn("Ключ підпису платежу " + (sendResult ? string.Empty : "НЕ ") + "відправлено на сервер.");
            }

            var snapshot = new PaymentSignSnapshot(payment);
            snapshot.KioskId = Certificates.TerminalID;
            byte[] hash;
            byte[] sign;
            // The hash covers the snapshot text with the terminal id set. Any step that does not
            // report success falls through to null without touching payment; Sign and, when the
            // flag is on, SignCertSn are set only after both hash and signature succeed.
            if (CipherWrapper.ComputeHash(_encoding.GetBytes(snapshot.ToString()), out hash,
                                          PaymentCertificate.PrivateKeyBytes) == CipherWrapper.CIPHER_SUCCESS)
            {
                if (CipherWrapper.CreateSign(PaymentCertificate.PrivateKeyBytes, hash, out sign) == CipherWrapper.CIPHER_SUCCESS)
                {
                    if (EnableLoggingPaymentSnapshot)
                        Log.Info("PaymentSignSnapshot: " + snapshot);
                    if (ShouldAddSignCertSerialToPayment)
                        payment.SignCertSn = PaymentCertificate.SerialNum.ForceNullIfEmpty();
                    payment.Sign = Convert.ToBase64String(sign);
                    return payment.Sign;
                }
            }
            return null;
        }

        public bool SendPaymentSignKey()
        {
            // Returns true when there is no key or it was already sent, false while generation
            // runs, and otherwise the result of the retried upload, which here does not throw on
            // failure.
            var paySignCertificate = DBCertificates.GetPaymentSignCertificate(null);
            if (paySignCertificate != null)
                if (paySignCertificate.TimeSent == null)
                {
                    if(InGenCertProcess)
                    {
                        Log.Info("Модуль в прцесі генерації ключа пропускаємо відправку.");
                        return false;
                    }
                    return SendPaymentSignKey(paySignCertificate);
                }
            return true;
        }

        /// <summary>
        /// Очищення ключів
        /// </summary>
        public void ClearSignKeys()
        {
            DBCertificates.DeleteAllPaymentSignCertificate();
            // Dropping the cache makes the next PaymentCertificate access read the database, so a
            // later check generates a new pair.
            _paymentCertificate = null;
        }

        /// <summary>
        /// Відправка ключа під час оновлення ПЗ на термінлі
        /// </summary>
        public bool SafeSendPaymentSignKey()
        {
            // Same decisions as SendPaymentSignKey(), but any exception, such as from the database
            // read, is logged and turned into false.
            try
            {
                var paySignCertificate = DBCertificates.GetPaymentSignCertificate(null);
                if (paySignCertificate != null)
                    if (paySignCertificate.TimeSent == null)
                    {
                        if (InGenCertProcess)
                        {
                            Log.Info("Модуль в прцесі генерації ключа пропускаємо відправку.");
                            return false;
                        }
                        return SendPaymentSignKey(paySignCertificate, false);
                    }
                return true;
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message, ex);
            }
            return false;
        }
        #endregion

        #region IServiceChecker Implementation
        public bool CheckService()
        {
            // The service check can generate and upload a key as a side effect.
            return CheckPaymentSignCertificate();
        }
        #endregion

        public bool CheckPaymentSignCertificate()
        {
            try
            {
                string eventMessage = null;
                bool certGenerated = false;
                // A missing key is generated only when the terminal has its own certificate;
                // without one, false is returned and no event is written.
                if (PaymentCertificate == null)
                {
                    try
                    {
                        var terminalCert = Garvifen.Terminal.Modules.Certificates.GetTerminalCertificate();
                        if (terminalCert == null)
                        {
                            Log.Warn("Термінал без сертифіката. Пропускаємо генерацію сертифікатів підпису!");
                            return false;
                        }

                        Log.Warn("Не знайдено сертифікат для підпису платежів, починаємо генерацію сертифіката.");
                        // Called without throwException, but a run that keeps failing still
                        // throws, which the catch below turns into the failure message.
                        GenerateNewKeys(terminalCert);
                        if (PaymentCertificate != null)
                            eventMessage = "Згенеровано при старті термінала по причині відсутності сертифіката.";
                        else eventMessage = "Не вдалося згенерувати сертифікат при старті";
                        // Set even when generation produced nothing; the null check below then
                        // decides the result, and the resend flag is skipped either way.
                        certGenerated = true;
                    }
                    catch (Exception e)
                    {
                        Log.Error("Помилка при генерації сертифікату підпису платежів.", e);
                        eventMessage = "Не вдалося згенерувати сертифікат при старті";
                    }
                }

                if (PaymentCertificate == null)
                {
                    Log.Warn("Не знайдено сертифікату підпису платежів.");
                    EventManager.AddToEventLog(EventSource.CryptoKeys, EventCode.CryptoKeysCheckNotExist, null);
                    return false;
                }
                else
                {
                    // Відправка ключа під час оновлення ПЗ на термінлі
                    if (!certGenerated && ResendPaymentSignCertAfterStart)
                        ResendPaymentSignCert();
                }

                Log.Warn("Сертифікат підпису платежів в порядку.");
                // eventMessage stays null when an existing key was found.
                EventManager.AddToEventLog(EventSource.CryptoKeys, EventCode.CryptoKeysCheckExist, eventMessage);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Помилка при генерації сертифікату підпису платежів.", e);
            }

            return false;
        }

        // Відправка ключа під час оновлення ПЗ на термінлі
        private void ResendPaymentSignCert()
        {
            try
            {
                Log.Info("Відправка ключа підпису на сервер по ознаці ResendPaymentSignCertAfterStart.");
                if (InGenCertProcess)
                {
                    Log.Info("Модуль в прцесі генерації ключа пропускаємо відправку.");
                    return;
                }
                // isSend false uploads the cached key again without marking it sent in the
                // database.
                SendPaymentSignKey(PaymentCertificate, false, false);
            }
            catch (Exception e)
            {
                Log.Error("Помилка при ResendPaymentSignCert.", e);
            }
        }

        private bool SendPaymentSignKey(PaymentSignCertificate cert, bool throwException = false, bool isSend = true)
        {
            try
            {
                // Waits at most 240 seconds for another upload and ignores the wait result; the
                // event stays reset until the finally block.
                _certSendEvent.WaitOne(TimeSpan.FromSeconds(240));
                _certSendEvent.Reset();

                // Only a false result is retried, after 5 and then 10 seconds, giving up to three
                // attempts; exceptions never reach Polly because the lambda turns them into false.
                var pol = Policy
                    .HandleResult<bool>(empty => empty == false)
                    .WaitAndRetry(new[]
                    {
                        TimeSpan.FromSeconds(5),
                        TimeSpan.FromSeconds(10),
                    }, (empty, timespan) =>
                    {
                        if (!empty.Result)
                            Log.InfoFormat("Помилка під час відправки PaymentSignCertificate на сервер. Наступна спроба через {0} секунд.", timespan.TotalSeconds);
                    });

                var result = pol.Execute(() =>
                {
                    try
                    {
                        Log.Info("Відправка PaymentSignCertificate (SN:" + cert.SerialNum + ") на сервер...");
                        ConnectionManager.TerminalService.SendPaymentSignKey(new PaymentSignCertificateArgs()
                        {
                            KioskId = Certificates.TerminalID,
                            CertificateType = cert.CertificateType,
                            PublicKey = cert.PublicKey,
                            TimeCreated = cert.TimeCreated,
                            SerialNum = cert.SerialNum
                        });
                        // Marking the row sent makes GenerateNewKeys create a new pair on its next
                        // run instead of reusing this one.
                        if (isSend)
                            DBCertificates.MarkPaymentSignCertificateAsSent(cert.CertificateId);
                        Log.Info("PaymentSignCertificate (SN:" + cert.SerialNum + ") успішно відправлено на сервер.");
                        // Caching the sent certificate lets SignPayment use it without another
                        // database read.
                        _paymentCertificate = cert;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message, ex);
                    }
                    return false;
                });

                if (!result)
                {
                    var errorMessage = "Не вдалося відправити PaymentSignCertificate (SN:" + cert?.SerialNum + ") на сервер.";
                    Log.Error(errorMessage);
                    // GenerateNewKeys relies on this throw to trigger its own retry.
                    if (throwException)
                        throw new Exception(errorMessage);
                }
                return result;
            }
            finally
            {
                // Always released, because GenerateNewKeys waits on this event with no timeout.
                _certSendEvent.Set();
            }
        }

        private bool CertificateCheck(ref PaymentSignCertificate certificate)
        {
            Log.Info("Перевірка ключів підпису...");

            byte[] hashBytes;
            byte[] signature;

            // The fixed string is hashed and signed using the private key bytes, then hashed using
            // the public key bytes, and the signature is verified against that hash after a Base64
            // round trip, so a mismatched pair fails.
            if (CipherWrapper.ComputeHash(_encoding.GetBytes("TestPaymentSignCertificate"), out hashBytes, certificate.PrivateKeyBytes) == CipherWrapper.CIPHER_SUCCESS &&
                CipherWrapper.CreateSign(certificate.PrivateKeyBytes, hashBytes, out signature) == CipherWrapper.CIPHER_SUCCESS)
            {
                string signatureBase64 = Convert.ToBase64String(signature);
                byte[] hashBytes2;
                if (CipherWrapper.ComputeHash(_encoding.GetBytes("TestPaymentSignCertificate"), out hashBytes2, certificate.PublicKeyBytes) == CipherWrapper.CIPHER_SUCCESS &&
                    CipherWrapper.VerifySign(certificate.PublicKeyBytes, hashBytes2, Convert.FromBase64String(signatureBase64)))
                {
                    Log.Info("Перевірка ключів підпису успішна.");
                    return true;
                }
            }

            // On any failure the stored pair is deleted and the caller's variable set to null
            // through ref, so it cannot be sent or used.
            Log.Error("Перевірка ключів підпису НЕ успішна.");
            DBCertificates.DeletePaymentSignCertificate(certificate.CertificateId);
            certificate = null;
            return false;
        }
    }
}
