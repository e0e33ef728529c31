using System;
using System.Linq;
using AuthorizeLocker;
using Garvifen.BusinessObjects.User;
using Interfaces;
using Interfaces.DB;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Tests in the "Terminal" collection run one after another and share one TerminalFixture, so
    /// the lock state and the server archive carry over between them.
    /// </summary>
    [Collection("Terminal")]
    public class AuthorizeLockerTests
    {
        private const string RegisterPath = "/v1.0/Kiosk/Setting/ServiceCard/Register/Zip";
        private readonly TerminalFixture _terminal;

        public AuthorizeLockerTests(TerminalFixture terminal)
        {
            _terminal = terminal;
            terminal.ConnectionManager.IsConnected = true;
        }

        [Fact]
        public void FailedLoginsLockTheServiceMenuUntilTheServerUnlocksIt()
        {
            var db = _terminal.Resolve<IDBAuthorizeManager>();
            // Lifts what an earlier run may have left; a zero-minute unlock unlocks nothing itself.
            db.CreateUnlock(0);
            // The event log keeps its times to the second: the locks below must come after that unlock.
            System.Threading.Thread.Sleep(1100);
            var authorizer = new Authorizer(db);

            // Every attempt before the last still finds the login open; the lock comes with the
            // MaxFailedAttempts-th failure.
            for (var i = 0; i < Authorizer.MaxFailedAttempts; i++)
            {
                Assert.False(authorizer.IsLoginLocked());
                Assert.False(authorizer.Login(() => false, "engineer"));
            }

            Assert.True(authorizer.IsLoginLocked());
            Assert.True(authorizer.BlockedTo > DateTime.Now);
            var checkedPassword = false;
            // While locked, Login fails without calling the password check, so checkedPassword
            // must stay false.
            Assert.False(authorizer.Login(() => checkedPassword = true, "engineer"));
            Assert.False(checkedPassword);

            // The lock is lifted for an authorizer built before the unlock, so it reads the unlock
            // when asked rather than when made.
            db.CreateUnlock(10);
            Assert.True(authorizer.IsUnlocked);
            Assert.False(authorizer.IsLoginLocked());
            Assert.True(authorizer.Login(() => true, "engineer"));
        }

        [Fact]
        public void ARegisteredCardSignsInWithItsPinAndItsRegistrationReachesTheServer()
        {
            var cards = _terminal.Resolve<IDBServiceCardManager>();
            // A fresh pepper on each run gives card hashes that no earlier run's rows share.
            cards.SetServiceCardPepper(Convert.ToBase64String(Guid.NewGuid().ToByteArray()));
            // "4149" plus the last twelve digits of the ticks makes a number of at most 16 digits
            // that differs from run to run.
            var card = new CardData { Number = "4149" + DateTime.Now.Ticks % 1000000000000L, Issuer = "VISA" };

            var result = _terminal.Resolve<ServiceCardRegistrationService>().Register(card, "2468", 7);

            Assert.Equal(ServiceCardRegisterResult.Registered, result);
            var login = _terminal.Resolve<ServiceCardLoginService>();
            var check = login.Check(card);
            Assert.Equal(ServiceCardCheckResult.Recognized, check.Result);
            Assert.True(login.VerifyPin(check.Card, "2468"));
            Assert.False(login.VerifyPin(check.Card, "2469"));
            // The lookup is by the whole number: one extra digit is not found.
            Assert.Equal(ServiceCardCheckResult.NotFound, login.Check(new CardData { Number = card.Number + "1", Issuer = "VISA" }).Result);

            using (var sender = new EventsSender.EventsSender())
            {
                sender.Initialize();
                // Waits until the server has archived this card's registration and the card is no
                // longer pending to send.
                Assert.True(EventsSenderTests.WaitFor(() => _terminal.Server.Archived<ServiceCardRegistration>(RegisterPath).Any(r => r.CardHash == check.CardHash)
                                                            && cards.GetServiceCardsToSend().All(c => c.CardHash != check.CardHash)));
            }
            var sent = _terminal.Server.Archived<ServiceCardRegistration>(RegisterPath).Single(r => r.CardHash == check.CardHash);
            Assert.Equal(7, sent.UserId);
            // Only a hash of the PIN reaches the server.
            Assert.DoesNotContain("2468", sent.PinHash);
        }
    }
}
