/*
 * Registers two card readers: a transport e-ticket reader and an NFC bank-card reader. Both follow
 * the same three-part pattern: the device type, an auto-search builder forwarded to the generic
 * IDeviceBuilder, and an AutoSearchDeviceManager forwarded to IInitializable. This way both search
 * managers are brought up by DependencyConfigurator's initialization pass.
 */
namespace AppConfigurator
{
    using Castle.MicroKernel.Registration;
    using Castle.MicroKernel.SubSystems.Configuration;
    using Castle.Windsor;
    using Interfaces;
    using Interfaces.Device;
    using Interfaces.Device.Builders;
    using Interfaces.Device.Readers.ETicket;
    using Interfaces.Device.Readers.Nfc;
    using CardReader.ETicket;
    using CardReader.NfcBankCardReader;
    using DeviceManager.Builders;
    using DeviceManager.SearchManagers;

    /// <summary>
    /// Класс регистрации считывателя билетов на транспорт и банковских карт по NFC.
    /// </summary>
    public class CardReaderInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<IETicketCardReader>().ImplementedBy<ETicketCardReader>());

            // One builder instance is shared between IAutoSearchDeviceBuilder and IDeviceBuilder
            // requests for the e-ticket reader, because a single component serves both services.
            container.Register(
                Component.For<IAutoSearchDeviceBuilder<IETicketCardReader>>()
                    .Forward<IDeviceBuilder<IETicketCardReader>>()
                    .ImplementedBy<ETicketCardReaderBuilder>());

            container.Register(
                Component.For<IDeviceSearchManager<IETicketCardReader>>()
                    .Forward<IInitializable>()
                    .ImplementedBy<AutoSearchDeviceManager<IETicketCardReader>>());

            container.Register(
                Component.For<INfcReader>().ImplementedBy<NfcReader>());

            container.Register(
                Component.For<IAutoSearchDeviceBuilder<INfcReader>>()
                    .Forward<IDeviceBuilder<INfcReader>>()
                    .ImplementedBy<NfcReaderBuilder>());
            
            // As with the e-ticket reader, the NFC search manager joins the IInitializable set, so
            // it is initialized by its priority at startup and uninitialized at shutdown.
            container.Register(
                Component.For<IDeviceSearchManager<INfcReader>>()
                    .Forward<IInitializable>()
                    .ImplementedBy<AutoSearchDeviceManager<INfcReader>>());
        }
    }
}
