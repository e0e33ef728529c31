using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ClientServices;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Garvifen.Terminal.Modules;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.Event;
using Interfaces.Language;
using Interfaces.Repository;
using SettingsConfig;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The terminal database layer on its own file: on Linux it lives in the temporary folder
    /// (Dispatcher/Database/terminaldb.db), keyed with the terminal certificate that each test
    /// puts into the current user's store.
    /// </summary>
    [Collection("DependencyManager")]
    public sealed class TerminalDbLayerTests : IDisposable
    {
        private const int TerminalId = 5150;

        private static readonly string DbFolder = Path.Combine(Path.GetTempPath(), TerminalDbLayer.ProjectName, "Database");

        private static readonly string DbFile = Path.Combine(DbFolder, TerminalDbLayer.FileName);

        private readonly X509Certificate2 _certificate;

        private readonly List<TerminalDbLayer> _layers = new List<TerminalDbLayer>();

        public TerminalDbLayerTests()
        {
            Fake.Shared(() => new SettingsManager { Settings = new Settings() });
            Fake.Shared(() => Fake.Of<IServicesCacheManager>(
                ("GetCache", a => ((Delegate)a[1]).DynamicInvoke()),
                ("GetCacheValue", a => ((Delegate)a[1]).DynamicInvoke()),
                ("GetCacheNullableValue", a => ((Delegate)a[1]).DynamicInvoke())));
            Fake.Shared(() => Fake.Of<IDBKioskData>());
            Fake.Shared(() => Fake.Of<IDBBillsManager>());
            Fake.Shared(() => Fake.Of<ILanguageContext>());
            Fake.Shared(() => Fake.Of<IAdProvider>());
            Fake.Shared(() => Fake.Of<IPaymentMethodTypeProvider>());
            Fake.Shared(() => Fake.Of<IServiceParametersProvider>());
            Fake.Shared<IClientServiceContext>(() => new ClientServiceContext());

            if (Directory.Exists(DbFolder))
                Directory.Delete(DbFolder, true);
            _certificate = TestCertificate.Install(TerminalId);
        }

        public void Dispose()
        {
            foreach (var layer in _layers)
                layer.Uninitialize();
            TestCertificate.Remove(_certificate);
            if (Directory.Exists(DbFolder))
                Directory.Delete(DbFolder, true);
        }

        [Fact]
        public void A_new_database_is_created_keyed_brought_up_to_date_and_opened_again()
        {
            var layer = Open();

            Assert.False(layer.HasError);
            Assert.True(File.Exists(DbFile));
            var password = AES.GetEncryptDatabaseKey(Certificates.GetTerminalCertificate().SerialNumber);
            Assert.Equal("111", ReadDbVersion(password));
            Assert.Throws<SQLiteException>(() => ReadDbVersion(null));

            // A database left at an older structure is brought up step by step to the newest.
            layer.ExecuteOtherQuery("UPDATE CONFIG SET value = '105' WHERE key = 'dbVersion'");
            layer.UpdateDbStructure(out var oldVersion, out var newVersion);
            Assert.Equal(105, oldVersion);
            Assert.Equal(111, newVersion);
            Assert.Equal(111, layer.DbVersion);

            layer.Uninitialize();
            var reopened = Open();

            Assert.False(reopened.HasError);
            Assert.Equal(111, reopened.DbVersion);
            Assert.Equal((int)EventCode.ChNoFoundBdCreateNew,
                         reopened.GetLastEvent(EventSource.TerminalDbLayer, EventCode.ChNoFoundBdCreateNew).EventID);
        }

        [Fact]
        public void A_stored_payment_is_read_back_with_its_fields()
        {
            var layer = Open();
            var service = new ClientServiceData(new ServiceInfo
            {
                Service = new Service { ServiceID = 101, Activated = true, PayMin = 1m, PayMax = 1000m },
                PayCommissions = new List<Commission>
                {
                    new Commission { ServiceID = 101, CommissionSum = 5m, PaymentMethod = PaymentMethod.Terminal.GetId() }
                }
            })
            {
                PayId = ((long)TerminalId << 32) | 7,
                UserMoneyInput = 100m,
                TotalCashSum = 105m
            };

            layer.OpenPayment(service).Commit();
            layer.ClosePayment(service.PayId, 3, "paid");

            var payment = layer.GetPayment(service.PayId);
            Assert.Equal(service.PayId, payment.PayID);
            Assert.Equal(101, payment.ServiceID);
            Assert.Equal(service.PaymentMethod, payment.PayMethodID);
            Assert.Equal(105m, payment.CashAmount);
            Assert.Equal(service.TotalPaySum, payment.PayAmount);
            Assert.Equal(service.TotalCommSum, payment.CommAmount);
            Assert.Equal(3, payment.StatusCodeId);
            Assert.Equal("paid", payment.PayDesc);
            // Opened with fractional seconds, closed without, both by SQLite's clock.
            Assert.True((payment.TimeClosed.Value - payment.TimeOpened.Value).Duration() < TimeSpan.FromMinutes(1));
            Assert.Equal(1, layer.AllNotSentPaymentsCount);
        }

        [Fact]
        public void An_event_added_to_the_log_is_read_back()
        {
            var layer = Open();

            layer.AddToEventLog(EventSource.Printer, EventCode.PrinterPaperLow, "paper 10%");

            var entry = layer.GetLastEvent(EventSource.Printer);
            Assert.Equal((int)EventCode.PrinterPaperLow, entry.EventID);
            Assert.Equal((int)EventSource.Printer, entry.EventSourceID);
            Assert.Equal("paper 10%", entry.BinData);
            Assert.Contains(layer.EventLogs, e => e.EventLogID == entry.EventLogID);
        }

        [Fact]
        public void A_damaged_database_file_is_moved_to_backup_and_recreated()
        {
            Directory.CreateDirectory(DbFolder);
            File.WriteAllText(DbFile, "this is not a database");

            var layer = Open();

            Assert.False(layer.HasError);
            var backup = Directory.GetFiles(Path.Combine(DbFolder, "Backup")).Single();
            Assert.Equal("this is not a database", File.ReadAllText(backup));
            Assert.Equal(111, layer.DbVersion);
            var damaged = layer.GetLastEvent(EventSource.SystemAgent, EventCode.DbDamaged);
            Assert.StartsWith("БД повреждена", damaged.BinData);
        }

        private TerminalDbLayer Open()
        {
            var layer = new TerminalDbLayer();
            _layers.Add(layer);
            return layer;
        }

        private static string ReadDbVersion(string password)
        {
            var connectionString = $"Data Source={DbFile};FailIfMissing=True;Pooling=False" + (password == null ? string.Empty : ";Password=" + password);
            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT value FROM CONFIG WHERE key = 'dbVersion'", connection))
                    return (string)command.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// A self-signed terminal certificate (CN = terminal id) in the current user's "My" store, built
    /// with Mono.Security's certificate builder (the tests run under Mono, which has no
    /// CertificateRequest).
    /// </summary>
    internal static class TestCertificate
    {
        public static X509Certificate2 Install(int terminalId)
        {
            var certificate = Create("CN=" + terminalId);
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
            return certificate;
        }

        public static void Remove(X509Certificate2 certificate)
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(certificate);
            store.Close();
        }

        private static X509Certificate2 Create(string subject)
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                var builderType = Type.GetType("Mono.Security.X509.X509CertificateBuilder, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756", true);
                var builder = Activator.CreateInstance(builderType, (byte)3);
                builderType.GetProperty("SerialNumber").SetValue(builder, Guid.NewGuid().ToByteArray().Take(8).ToArray());
                builderType.GetProperty("IssuerName").SetValue(builder, subject);
                builderType.GetProperty("SubjectName").SetValue(builder, subject);
                builderType.GetProperty("NotBefore").SetValue(builder, DateTime.UtcNow.AddMinutes(-1));
                builderType.GetProperty("NotAfter").SetValue(builder, DateTime.UtcNow.AddDays(1));
                builderType.GetProperty("SubjectPublicKey").SetValue(builder, rsa);
                var der = (byte[])builderType.GetMethod("Sign", new[] { typeof(AsymmetricAlgorithm) }).Invoke(builder, new object[] { rsa });
                return new X509Certificate2(der);
            }
        }
    }
}
