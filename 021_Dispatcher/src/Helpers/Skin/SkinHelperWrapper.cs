using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Annotations;
using DbStrings = Interfaces.DB.Enums;
using Interfaces.Language;
using GenericSkin.Interfaces;

namespace Dispatcher.Helpers.Skin
{
    /// <summary>
    /// Обертка для objectDataProvider в Resources. Чтобы иметь возможность подключить skinHelper в разных местах, не создавая много новых экземпляров
    /// </summary>
    public static class SkinHelperWrapper
    {
        private static SkinHelper _skinHelper;
        /// <summary>
        /// One shared instance is created on first access, so every resource that references it
        /// sees the same helper.
        /// </summary>
        public static SkinHelper SkinHelper => _skinHelper ?? (_skinHelper = new SkinHelper());

    }

    /// <summary>
    /// Помощник для работы с активным скином (получения с загрузкой из БД значений, установки стилей для некоторых элементов)
    /// </summary>
    public class SkinHelper : INotifyPropertyChanged
    {
        /// <summary>
        /// Read anew on each access, so the texts below follow the skin currently set in
        /// SkinManager.
        /// </summary>
        public ISkin ActiveSkin => UIDispatcher.SkinManager?.ActiveSkin;

        private ILanguageContext _languageContext;
        /// <summary>
        /// Resolved on first use and then cached. If the resolve gives null, it is tried again on
        /// the next access.
        /// </summary>
        private ILanguageContext LanguageContext => _languageContext ??
                                            (_languageContext = Utilities.DependencyManager.Resolve<ILanguageContext>());

        /// <summary>
        /// Информация о возможности получения товаров через телеграм бота
        /// </summary>
        public string InfoPsTgBot => ActiveSkin == null ? null : LanguageContext?.Translate(ActiveSkin.InfoPsTgBotUid);

        /// <summary>
        /// Адрес телеграм бота
        /// </summary>
        public string InfoPsTgBotAddress => ActiveSkin == null ? null : LanguageContext?.Translate(ActiveSkin.InfoPsTgBotAddressUid);

        /// <summary>
        /// Адрес QR кода для телеграм бота
        /// </summary>
        public string InfoPsTgBotQRAddress => ActiveSkin == null ? null : LanguageContext?.Translate(ActiveSkin.InfoPsTgBotQRAddressUid);

        /// <summary>
        /// Адрес QR кода для телеграм бота получения статуса оплаты
        /// </summary>
        public string InfoPsPayStatusQRAddress => ActiveSkin == null ? null : LanguageContext?.Translate(ActiveSkin.InfoPsPayStatusQRAddressUid);

        /// <summary>
        /// Occurs when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Вызывает событие PropertyChanged
        /// </summary>
        /// <param name="propertyName">Имя изменившегося свойства</param>
        [NotifyPropertyChangedInvocator]
        public void OnPropertyChanged(string propertyName)
        {
            // Public because the text properties have no setters and raise nothing themselves.
            // Outside code calls this to refresh bindings, for example after a skin change.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
