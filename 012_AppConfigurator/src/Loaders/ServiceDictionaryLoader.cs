/*
 * Loads the service dictionary and then, if the UI manager is currently on the services page,
 * refreshes the service view so it shows the freshly loaded data.
 */
using Interfaces;
using log4net;
using Utilities;
using Interfaces.UI;

namespace AppConfigurator.Loaders
{
    class ServiceDictionaryLoader : ILoader
    {
        private readonly ILog Logger = LogManager.GetLogger("ServiceDictionaryLoader");

        /// <summary>
        /// Загрузка словаря
        /// </summary>
        public void Load()
        {
            Logger.Info("Start loading service dictionary...");
            var serviceDictionary = DependencyManager.Resolve<IServiceDictionary>();
            serviceDictionary.Load();
            Logger.Info("The service dictionary is loaded.");
            Logger.Info("Update service view.");
            var uiManager = DependencyManager.Resolve<IUIManager>();
            // A null UI manager only skips the refresh; the dictionary has already been loaded by
            // this point.
            if(uiManager is null == false)
            {
                if (uiManager.IsCurrentServicesPage)
                {
                    uiManager.UpdateServiceView();
                }
            }
        }
    }
}
