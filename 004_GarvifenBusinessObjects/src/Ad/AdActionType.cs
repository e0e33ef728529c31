namespace Garvifen.BusinessObjects.Ad
{
    /// <summary>
    /// Тип действия для слайда
    /// </summary>
    public enum AdActionType
    {
        /// <summary>
        /// просто показать
        /// </summary>
        Show = 1,
        /// <summary>
        /// переход на услугу
        /// </summary>
        GoToService = 2,
        /// <summary>
        /// переход на группу кнопок
        /// </summary>
        GoToGroupButton = 3,
        None = Show,
        Service = GoToService,
        Button = GoToGroupButton,
        Add = 4
    }
}
