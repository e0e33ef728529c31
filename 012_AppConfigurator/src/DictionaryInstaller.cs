/*
 * Registers the XML service dictionary as one component answering both IServiceDictionary and
 * IServiceParametersProvider, so both requests get the same XmlServiceDictionary instance.
 */
namespace AppConfigurator
{
    using Castle.MicroKernel.Registration;
    using Castle.MicroKernel.SubSystems.Configuration;
    using Castle.Windsor;
    using Interfaces;
    using Repositories.Dictionary;

    /// <summary>
    /// Класс регистрации XML-словаря.
    /// </summary>
    public class DictionaryInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<IServiceDictionary, IServiceParametersProvider>()
                    .ImplementedBy<XmlServiceDictionary>());
        }
    }
}
