using System.Collections.Generic;
using ClientServices;
using Dispatcher.Xaml.PhoneNumberVerification.Pollers;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.ClientIdentification;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.Network.Clients;
using Interfaces.RequisitesValidation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The identification poller of the phone number confirmation, fed the server's answers as its
    /// timer hands them over.
    /// </summary>
    [Collection("DependencyManager")]
    public class DispatcherPhoneNumberVerificationTests
    {
        /// <summary>
        /// The id is stored as soon as it comes. Confirmation sets the flag and starts validation
        /// exactly once.
        /// </summary>
        [Fact]
        public void Client_id_is_kept_until_the_client_is_confirmed_and_then_validation_starts()
        {
            using (var scope = new TestContainer())
            {
                scope.AddClientServiceFakes();
                var manager = scope.Add<IClientServiceManager>(new ClientServiceManager());
                var context = scope.Add<IClientServiceContext>(new ClientServiceContext());
                context.LoadServiceOnly(new ServiceInfo
                {
                    Service = new Service { ServiceID = 101, Activated = true, PayMin = 1m, PayMax = 1000m },
                    PayCommissions = new List<Commission>()
                });

                var validations = 0;
                scope.Add(Fake.Of<IRequisitesValidator>(("BeginValidate", args => { validations++; return null; })));

                // An hour between polls: the test drives the poller, not its timer.
                using (var poller = new ClientIdentificationPollerBase<TelegramIdentifcationRequest, TelegramIdentifcationResponse>(
                           3600, Fake.Of<IPollerService<TelegramIdentifcationRequest, TelegramIdentifcationResponse>>()))
                {
                    poller.ReceiveMessage(new TelegramIdentifcationResponse { ClientCnsId = 77 });
                    // A later answer without an id keeps the one already given.
                    poller.ReceiveMessage(new TelegramIdentifcationResponse());

                    // The id is kept as a long in the current item.
                    Assert.Equal(77L, manager.CurrentItem["client_cns_id"]);
                    Assert.False(context.IsClientConfirmed);
                    // Validation waits for confirmation, not for the id.
                    Assert.Equal(0, validations);

                    poller.ReceiveMessage(new TelegramIdentifcationResponse { ClientConfirmed = true, ClientCnsId = 77 });

                    Assert.True(context.IsClientConfirmed);
                    // Confirmation is also written to the current item as "1".
                    Assert.Equal("1", manager.CurrentItem["client_confirmed"]);
                    // The confirming answer starts validation once.
                    Assert.Equal(1, validations);
                }
            }
        }

        [Fact]
        public void A_confirmation_without_an_id_is_validated_with_the_id_given_before()
        {
            using (var scope = new TestContainer())
            {
                scope.AddClientServiceFakes();
                var manager = scope.Add<IClientServiceManager>(new ClientServiceManager());
                scope.Add<IClientServiceContext>(new ClientServiceContext()).LoadServiceOnly(new ServiceInfo
                {
                    Service = new Service { ServiceID = 101, Activated = true, PayMin = 1m, PayMax = 1000m },
                    PayCommissions = new List<Commission>()
                });
                object validatedId = null;
                // The id is read when validation starts, so this is the value validation sees.
                scope.Add(Fake.Of<IRequisitesValidator>(("BeginValidate", args => validatedId = manager.CurrentItem["client_cns_id"])));

                using (var poller = new ClientIdentificationPollerBase<TelegramIdentifcationRequest, TelegramIdentifcationResponse>(
                           3600, Fake.Of<IPollerService<TelegramIdentifcationRequest, TelegramIdentifcationResponse>>()))
                {
                    poller.ReceiveMessage(new TelegramIdentifcationResponse { ClientCnsId = 77 });
                    // This answer carries no id. The 77 given before is the one used.
                    poller.ReceiveMessage(new TelegramIdentifcationResponse { ClientConfirmed = true });

                    Assert.Equal(77L, validatedId);
                }
            }
        }
    }
}
