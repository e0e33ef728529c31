namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Способ отображения картинки в popup-окне над кнопкой услуги.
    /// </summary>
    public enum ServicePopupImageMode
    {
        /// <summary>
        /// Картинка не показывается.
        /// </summary>
        None = 0,

        /// <summary>
        /// Картинка отображается слева от текста.
        /// </summary>
        LeftOfText = 1,

        /// <summary>
        /// Картинка отображается справа от текста.
        /// </summary>
        RightOfText = 2,

        /// <summary>
        /// Картинка отображается над текстом.
        /// </summary>
        AboveText = 3,
        UnderText = 4,
        Banner = 5,
        Background = 6,
        FullHeight = 7
    }

    /// <summary>
    /// Хелпер для разрешения способа отображения картинки popup-окна по услуге.
    /// </summary>
    public static class ServicePopupImageModeHelper
    {
        /// <summary>
        /// Имя атрибута услуги, в котором хранится картинка для popup-окна.
        /// </summary>
        public const string ImageParamName = "PopupImage";

        /// <summary>
        /// Имя атрибута услуги, определяющего способ отображения картинки popup-окна
        /// (значение - число из <see cref="ServicePopupImageMode"/>).
        /// </summary>
        public const string ModeParamName = "PopupImageMode";

        /// <summary>
        /// Разрешить способ отображения картинки из наличия картинки и значения атрибута-режима.
        /// Если атрибут режима отсутствует или не распознан, вернуть <see cref="ServicePopupImageMode.None"/>.
        /// </summary>
        /// <param name="imagePath">Изображение popup-окна (base64, либо пустая строка / null).</param>
        /// <param name="modeValue">Строковое значение атрибута режима (как пришло с сервера).</param>
        /// <returns>Способ отображения картинки.</returns>
        public static ServicePopupImageMode Resolve(string imagePath, string modeValue)
        {
            // With no image there is nothing to place, so any mode gives None. A missing mode
            // value also gives None, even when an image is present.
            if (string.IsNullOrEmpty(imagePath) || string.IsNullOrEmpty(modeValue))
            {
                return ServicePopupImageMode.None;
            }

            int modeAsInt;
            // Surrounding spaces are tolerated, so " 2 " resolves to RightOfText. Non-numeric text
            // yields None instead of throwing.
            if (!int.TryParse(modeValue.Trim(), out modeAsInt))
            {
                return ServicePopupImageMode.None;
            }

            // Casting any int to the enum succeeds, including undefined values such as 7. The
            // switch below lets through only the three placement values, so 0 and anything unknown
            // become None.
            ServicePopupImageMode mode = (ServicePopupImageMode)modeAsInt;
            switch (mode)
            {
                case ServicePopupImageMode.LeftOfText:
                case ServicePopupImageMode.RightOfText:
                case ServicePopupImageMode.AboveText:
                    return mode;

                default:
                    return ServicePopupImageMode.None;
            }
        }
    }
}
