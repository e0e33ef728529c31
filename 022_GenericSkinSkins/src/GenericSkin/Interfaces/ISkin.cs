namespace GenericSkin.Interfaces
{
    using System;

    /// <summary>
    ///     Скин приложения
    /// </summary>
    public interface ISkin
    {
        /// <summary>
        ///     Название скина
        /// </summary>
        string Name { get; }

        /// <summary>
        ///     Начальная страница
        /// </summary>
        string StartPage { get; }

        /// <summary>
        ///     Ссылка на ресурсы скина
        /// </summary>
        Uri ResourceDictionaryUri { get; }

        /// <summary>
        /// Является ли скин скином идентификации
        /// </summary>
        bool IsIdentity { get; }
        
        /// <summary>
        /// Включена ли общая анимация в скине
        /// </summary>
        bool AnimationsEnabled { get; }

        /// <summary>
        /// Стартовый раздел для работы с одним выбранным УИД
        /// </summary>
        int UiStartUid { get; }

        /// <summary>
        ///     Должен ли в скине отображаться хедер
        /// </summary>
        bool ShowHeaderForSkin { get; }

        /// <summary>
        ///     Есть ли в скине гирлянды для анимации
        /// </summary>

        bool GarlandsAnimationsIsEnabled { get; }

        /// <summary>
        /// Section UIDs for messenger-bot details and for payment-status QR codes. SkinBase returns
        /// 2415, 2414, 3032 and 3031, and BrideViaSkin returns 3033 to 3036.
        /// </summary>
        int InfoPsTgBotUid { get; }
        int InfoPsTgBotAddressUid { get; }
        int InfoPsTgBotQRAddressUid { get; }
        /// <summary>
        /// Unlike the three above, this UID is for the payment-status QR rather than the bot.
        /// </summary>
        int InfoPsPayStatusQRAddressUid { get; }
    }
}
