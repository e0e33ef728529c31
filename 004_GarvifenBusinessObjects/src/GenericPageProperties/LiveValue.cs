namespace Garvifen.BusinessObjects.GenericPageProperties
{
    /// <summary>
    /// Значение, подобранное сервером для поля генерической страницы.
    /// </summary>
    public class LiveValue
    {
        public string Key { get; set; }

        public string Val { get; set; }
    }
}
