using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using CipherWrapperNET;
using DigitalSignatureProvider;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Certificates;
using Garvifen.BusinessObjects.Payments;
using Garvifen.Terminal.Modules;
using Interfaces.DB;
using Interfaces.Modules;
using Network.ServiceClients.Model;
using Newtonsoft.Json;
using SettingsConfig;
using Utilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// One terminal for the server-facing tests: a terminal certificate (CN 4242) in the current user's store, settings
    /// that point Kiosk.Api at a stand-in server on 127.0.0.1, the real database layer and the real ConnectionManager
    /// in the container as AppConfigurator registers them. Several of these classes cache what they resolve in static
    /// fields, so the tests share it and run alone.
    /// </summary>
    [CollectionDefinition("Terminal", DisableParallelization = true)]
    public class TerminalCollection : ICollectionFixture<TerminalFixture>
    {
    }

    public sealed class TerminalFixture : IDisposable
    {
        private const string PfxPassword = "test";
        private const string TerminalPfx = "MIIJQQIBAzCCCQcGCSqGSIb3DQEHAaCCCPgEggj0MIII8DCCA6cGCSqGSIb3DQEHBqCCA5gwggOUAgEAMIIDjQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQIVkhAk8G4htwCAggAgIIDYM8eW8tFhj72ePSSj8Of2Sn+qth3roP6rb0CLnlxASM1w6AMEbnK0oSHr6zql+2JyHuN612vMRrIB8eV/npuUQAhUR3q4PyKZhLYSaTpCqYyalkDhDBWLkhPwcLAXYKRurjYu2kAaFlBdCRU0fbN6348M/c4plAkmyWWW2M80UkpurCsfFqMJAl5ownf+2txSrwCINr87zI+QyHgZ9G4Yy3sR+5To1Mm1g0YkcSEK6T2DuxvbzDwlPcYnz1rzuU//NaPrdwsZzDT5BGFytyGSFzMK8Aqt/HR34oDerLNSf6Reji2JIPaPn6rlNPZrXB58kKu79QgSShtLS3AIhf3rRDaut1eVi0qaeExMnzcnU7aw1BmMaRO0GBzfhbF2y8l/TiZuUwGQnnmm/Ukr15rDyUCuwWrTARTMvIdAHH0BkzL+l3nLQOQlvToeQhJxF8imMkwZmnHbFFl4gVb5VVzq9DkBTLnXm15oodiB7yDmncftRFZNGUIxA+5uZPDLXNCHxM9YlgOdTE4HLlT+jI22rA7km/JzEyIl1OucjktQZRH7fEVH6Z9xuNrBNz9578BHu+7dt98zxcQXpORGcC2dopU7sytfLijW+SuYHNhGtTBf+IC4jdtvbVLwiPW9MCadn4+wFYF6+9Drz4lfRtdNlNp1N+VHTmlO9TmV513y2LSfqZGhu/1G1XagevG9YU0sy1763iuy3v3nq4H7A7Q8TW7Np9wFY2GxEJzayrmMjbmIhwvzzuYfJSaYMq/233Ttj4co9kztCK60ZUAVCSR9NgQmU+FcZnsh0kzJGARCWp+UDwxgdRgjJc+nReYJAssG1JwVzo6x7UM8caxUeyjsEVI4qxq2uj5FgLmlxYVtKvR+NSMHcbY3oefGgGoLjtNCIEO01Mjq1p77XDf9zsqI6F90giP1mZ+ego2OME5XPPk4wAx3TgeWL58iDQX+UhmutNVK2LSqR+4SI9BXlovZq5WPkShc8wKh4IwesVLVRLMTUqvCvvEIovDEo6BS0UpAXMoMLWO6AEn6v7VQxxMQzd0Jj4IfxQVbaznTXaRnB7xAS5gwIgK86cL5FLUVqSDQlxqjgcUCNSSUJ5J7WnQxetZzujpELH6sABtClMgKqHDxvNlgxrD9lCB6t/jA/K3PzCCBUEGCSqGSIb3DQEHAaCCBTIEggUuMIIFKjCCBSYGCyqGSIb3DQEMCgECoIIE7jCCBOowHAYKKoZIhvcNAQwBAzAOBAhPxzYhSd3gCQICCAAEggTIYqziercTzbfINOJnl5AGS+ejs7JUlmw8dI0NeqWkatLoMX4vCamyWZWvxwJZaXnvoK5s1qPEpR64/X5ul1S5xidlwxAxjTokwl/Ly/btfSecdMzNAg+Zf6QVJ3d4/hPKcd20q7ta9Ld2rKT7cpPV51vOCXAyn8u/XMahuwTZR/8Ma1vxZPbhTyX0WyYEUom1hXUHlphpXki8RI0hOVOFBIq6SO56VHpQkDEOqLU9f7pfSYZdNdP8YQrSMomzVKuSsmJrS/DKbGmyvElcrKoQjZ1repZ8Z2CIsixklVycUphedj/sVFJy/TyjCKnlKgVmt5m9DlZUs4lT8TRYZCXRVLi/kU5doQ31MZrHRfieEi64nmx4iYDrinlAhPPneY6LMQ3k+PQK/OPLiSdIRAkpqdzE3r3zZXv5bpWthO5VAShDp5/M/dv6QKmIFLK5fZs9vKGblS3WwL2Om7DtHRluNNIZEjvDQlfAknEQsAH+gn4z53ws1FxUdNXpjnEZ6ksWHPjB9+Pz1nOFRvCoyYzHS8iq39/CjMqmeZpuGl1xxcw5pucHhKGZeRb2ifhgVweM1HMdXW96WButcM10XC/V9H4SoYq4BNyid7bYoaeZKjsAMWZndwtfAiVbAqmy24edqL3amH1vrM9+lcA+OzRUJqaQfxglMZBRV7LaZUfzqcNRzmBcVWjaDcX9ufk34yFY8+sPX/gpz0WtTDU409BUTtIQvGPLkMv1AFS78Yz7Y3+etDcFIBf0UD1WhTEomUj+sGWw7SMtOIwS4hCnr+uhtWsT6lD5qQd7DV1LHwFqS4YXNxLqQf1ZBVZcf3s1d6EDNv54jKMUMn5c2vwPJfkmlLNOUDXll//6clUCQJRhU+vXwxYrA9438ucim1a9NVHFg97fJbJw/ZtTVXbp5tCaw+jSmJLlPRVcAMWL1dLkJ9diiC79EYeTbr3htmcwLGQ5SrJuKWUOwrPQpHubMOBS8bZyFQSupJEpZdlCbiz50nVMY4NmzRUaT39uqMqJlWX+rlJl4zoDZLTS4eXEu/qoIpbUI5CnJX60Zh9VmUgClVw4eIiYBIbQ/ujn4B1ArxIuMryaWeG3dY/1BwxU8tlFf8b4tlxU33wnytY8VmFfsEp+E8OKtI7Jz30MFnEo+t2cqYidT4sETUcRJOeJ3XKeYl29SrL4Ah9f/tIYJGPsOayNHVK5E2I15F0kLNmERlNQIfabj7wI4SdTOPN4VaAP6t/LV8SSuiQvY7u6LeFPs5jTUFYi0+SJCUxwPMnGPFg4ioYchlLHQLZ4vqQDYneQg7PedNnrtbS4YYsxf26q3iDb/VmSXJyo00Oh6BWgpUP26q3Ri+LcWDwfPbr18OAU2I8q0phThJKDh7suxhAK6xcHbVN9qyjmgNVIFCn0/v3uTbzny9A7RDe8jKusBGBWZ1toK2UFgMSo5esPO0iGtzthQKuPvBsQ4irGHqynn/xVUGYpYoeqdFXQtGIYcydN64T+DgiPuPqdQyTrP5CP908U0WKdH6M+sJtMjL594Of7N3g5mxDzufmqPupesumLqMOwqvnz0NutGBKDDJ+Fv4sZspTlJ3SMytloe5UztxS/Ol9p+Tg4oIzkN6ahKRwQbLR+O0ICdSUAMSUwIwYJKoZIhvcNAQkVMRYEFM0nd0Vwp8ipuFv2E3kkyKBWhG/aMDEwITAJBgUrDgMCGgUABBR7nse36tq/zQOid1v+7k7VjaLkRgQIqLvBF82RIUwCAggA";

        private readonly X509Certificate2 _certificate;
        private readonly RSACryptoServiceProvider _monoKeyPair;

        public TerminalFixture()
        {
            Server = new KioskApiStandIn();
            Settings = new SettingsManager { Settings = new SettingsConfig.Settings() };
            Settings.Settings.NetworkSettings.KioskApiURL = Server.Url;

            _certificate = Certificates.ImportFromPFX(Convert.FromBase64String(TerminalPfx), PfxPassword);
            // Needs the imported certificate with its private key, so it runs after the import.
            _monoKeyPair = KeepPrivateKeyForMonoStore(_certificate);

            var container = new WindsorContainer();
            DependencyManager.Container = container;
            container.Register(Component.For<SettingsManager>().Instance(Settings));
            // Every interface TerminalDbLayer implements resolves to it, as the database layer
            // does in the program.
            container.Register(Component.For(typeof(TerminalDbLayer).GetInterfaces()).ImplementedBy<TerminalDbLayer>());

            // ConnectionManager keeps the first SettingsManager it resolves in a static field; one left by an earlier
            // test is pointed at this server too.
            Network.ConnectionManager.SettingsManager.Settings.NetworkSettings.KioskApiURL = Server.Url;
            ConnectionManager = new Network.ConnectionManager(new PersonalAreaSession(), null);
            container.Register(Component.For<IConnectionManager>().Instance(ConnectionManager));
            container.Register(Component.For<AuthorizeLocker.IServiceCardSettings>().ImplementedBy<AuthorizeLocker.ServiceCardSettings>(),
                               Component.For<AuthorizeLocker.ServiceCardRegistrationService>(),
                               Component.For<AuthorizeLocker.ServiceCardLoginService>());
            // The Watchers module's check is not part of these tests.
            container.Register(Component.For<Interfaces.IWorkChecker>().Instance(new IdleWorkChecker()));
        }

        public KioskApiStandIn Server { get; }

        public SettingsManager Settings { get; }

        internal Network.ConnectionManager ConnectionManager { get; }

        public T Resolve<T>() => DependencyManager.Resolve<T>();

        public void Dispose()
        {
            Server.Dispose();
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // Removes the same certificate that the constructor imported into the current user's
            // store.
            store.Remove(_certificate);
            store.Close();
            if (_monoKeyPair != null)
            {
                _monoKeyPair.PersistKeyInCsp = false;
                _monoKeyPair.Clear();
            }
        }

        private sealed class IdleWorkChecker : Interfaces.IWorkChecker
        {
            public void CheckIfTerminalIsWorking()
            {
            }
        }

        /// <summary>
        /// Mono's certificate store keeps no private key of an added certificate; it reads one from the key container
        /// named after the certificate's hash. Windows needs nothing here.
        /// </summary>
        private static RSACryptoServiceProvider KeepPrivateKeyForMonoStore(X509Certificate2 certificate)
        {
            // Loaded by name; it is null on a runtime without Mono.Security.
            var monoCertificate = Type.GetType("Mono.Security.X509.X509Certificate, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            // Null tells Dispose there is no key container to remove.
            if (Type.GetType("Mono.Runtime") == null || monoCertificate == null)
                return null;

            // Mono names the key container after this hash, so it is computed with Mono's own
            // certificate class.
            var hash = (byte[])monoCertificate.GetProperty("Hash").GetValue(Activator.CreateInstance(monoCertificate, certificate.RawData));
            // The container name is the hash as upper-case hex without dashes: BitConverter gives
            // "0A-1B", which becomes "0A1B".
            var keyPair = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = BitConverter.ToString(hash).Replace("-", string.Empty) });
            // ExportParameters(true) carries the private part, which the store needs for signing.
            keyPair.ImportParameters(((RSA)certificate.PrivateKey).ExportParameters(true));
            // Keeps the key in the container after this object goes. Dispose sets this back to
            // false and calls Clear to remove it.
            keyPair.PersistKeyInCsp = true;
            return keyPair;
        }
    }

    /// <summary>
    /// Stand-in for the Kiosk.Api server on 127.0.0.1: hands out access tokens, records every other request and answers
    /// 200, or FailWith while that is set.
    /// </summary>
    public sealed class KioskApiStandIn : IDisposable
    {
        private readonly StandInKioskApi _server;

        public KioskApiStandIn()
        {
            _server = new StandInKioskApi(Answer);
            Url = new Uri(new Uri(_server.BaseUrl), "/").ToString();
        }

        public string Url { get; }

        public ConcurrentQueue<Tuple<string, string>> Received { get; } = new ConcurrentQueue<Tuple<string, string>>();

        public HttpStatusCode? FailWith { get; set; }

        /// <summary>
        /// Paths of the requests answered with FailWith.
        /// </summary>
        public ConcurrentQueue<string> Refused { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// The archived object in the body of the requests recorded for path (the body is the JSON of a byte array).
        /// </summary>
        public T[] Archived<T>(string path)
        {
            // The body is a JSON array of bytes, so it is parsed into bytes before the archive is
            // opened.
            return Received.Where(r => r.Item1 == path)
                           .Select(r => ArchiverSerializer.ExtractObject<T>(JsonConvert.DeserializeObject<byte[]>(r.Item2)))
                           .ToArray();
        }

        private (int, string) Answer(string path, string body)
        {
            // Tokens are answered before FailWith is checked, so authorisation keeps working while
            // other requests fail. Each token is a new Guid.
            if (path == "/v1.0/Kiosk/Auth/Token")
                return (200, JsonConvert.SerializeObject(new ShortToken { AccessToken = Guid.NewGuid() }));
            if (FailWith.HasValue)
            {
                // A refused request goes only here and never into Received.
                Refused.Enqueue(path);
                return ((int)FailWith.Value, "{}");
            }
            Received.Enqueue(Tuple.Create(path, body));
            return (200, "{}");
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }

    [Collection("Terminal")]
    public class SignatureTests
    {
        private const string PaymentSignKeyPath = "/v2.0/Kiosk/Command/PaymentSignKey/Zip";
        /// <summary>
        /// The snapshot text is hashed in this code page. Another encoding changes the bytes of
        /// non-ASCII text and with them the hash.
        /// </summary>
        private static readonly Encoding SnapshotEncoding = Encoding.GetEncoding("windows-1251");
        private readonly TerminalFixture _terminal;

        public SignatureTests(TerminalFixture terminal)
        {
            _terminal = terminal;
        }

        [Fact]
        public void SignedPaymentVerifiesWithTheKeySentToTheServerAndAChangedOneDoesNot()
        {
            var manager = new CertificateManager();
            // Stored sign keys are cleared first, so the pair generated next is the one that
            // signs.
            manager.ClearSignKeys();
            manager.GenerateNewKeys(Certificates.GetTerminalCertificate(), true);

            // The amounts add up: 98.5 paid plus 1.5 commission makes 100 cash.
            var payment = new Payment { PayID = 7001, ServiceID = 12, CashAmount = 100m, PayAmount = 98.5m, CommAmount = 1.5m, TimeOpened = new DateTime(2026, 1, 2, 3, 4, 5), Properties = "account=380501234567;" };
            var sign = manager.SignPayment(payment);

            Assert.NotNull(sign);
            Assert.Equal(sign, payment.Sign);
            // The server got the public key (and the terminal marked it sent): the signature is checked with it.
            var sentKey = _terminal.Server.Archived<PaymentSignCertificateArgs>(PaymentSignKeyPath).Last();
            Assert.Equal(4242, sentKey.KioskId);
            // Duration makes the gap positive, and a day's tolerance absorbs a time zone
            // difference in TimeCreated.
            Assert.True((DateTime.UtcNow - sentKey.TimeCreated).Duration() < TimeSpan.FromDays(1));
            Assert.NotNull(_terminal.Resolve<IDBCertificates>().GetPaymentSignCertificate(null).TimeSent);
            var publicKey = Convert.FromBase64String(sentKey.PublicKey);

            Assert.True(Verifies(payment, publicKey, sign));
            // 98.5 becomes 985, which changes the snapshot text, so the old signature must fail.
            payment.PayAmount = 985m;
            Assert.False(Verifies(payment, publicKey, sign));
        }

        private static bool Verifies(Payment payment, byte[] publicKey, string sign)
        {
            // 4242 matches the CN of the terminal certificate the fixture installs.
            var snapshot = new PaymentSignSnapshot(payment) { KioskId = 4242 };
            byte[] hash;
            // The hash has to succeed before the signature is checked against it.
            Assert.Equal(CipherWrapper.CIPHER_SUCCESS, CipherWrapper.ComputeHash(SnapshotEncoding.GetBytes(snapshot.ToString()), out hash, publicKey));
            return CipherWrapper.VerifySign(publicKey, hash, Convert.FromBase64String(sign));
        }
    }
}
