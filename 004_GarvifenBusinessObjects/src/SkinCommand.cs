namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Values are implicit, so Timer is 0 and is the default.
    /// </summary>
    public enum SkinCommand
    {
        Timer,          //сброс таймера для возврата к первому окну
        ServicesWindow, // перейти на окно выбора услуг
        OtherWindow     // не требует действий
    }
}
