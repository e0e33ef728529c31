using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ClientServices;
using Garvifen.Terminal.Modules;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.Language;
using Interfaces.Repository;
using SettingsConfig;

namespace Program.Tests
{
    /// <summary>
    /// The terminal the database tests run on: the services the database layer resolves from the
    /// shared container, an empty database folder in the temporary folder
    /// (Dispatcher/Database) and a terminal certificate of the given id in the current user's
    /// store. Dispose closes the layers that Open made, removes the certificate and the database.
    /// </summary>
    internal sealed class TestTerminal : IDisposable
    {
        public static readonly string DbFolder = Path.Combine(Path.GetTempPath(), TerminalDbLayer.ProjectName, "Database");

        private readonly X509Certificate2 _certificate;

        private readonly List<TerminalDbLayer> _layers = new List<TerminalDbLayer>();

        public TestTerminal(int terminalId, bool sharedServices = true)
        {
            if (sharedServices)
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
            }

            DeleteDatabase();
            _certificate = TestCertificate.Install(terminalId);
        }

        /// <summary>
        /// A new database layer on the terminal's database, closed when the terminal is disposed.
        /// </summary>
        public TerminalDbLayer Open()
        {
            var layer = new TerminalDbLayer();
            _layers.Add(layer);
            return layer;
        }

        public void Dispose()
        {
            foreach (var layer in _layers)
                layer.Uninitialize();
            TestCertificate.Remove(_certificate);
            DeleteDatabase();
        }

        private static void DeleteDatabase()
        {
            if (Directory.Exists(DbFolder))
                Directory.Delete(DbFolder, true);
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
