namespace Garvifen.BusinessObjects.GenericPageProperties
{
    /// <summary>
    /// Одна услуга из списка "service_list", который сервер присылает для генерической страницы.
    /// Выбранное имя сохраняется в переменную SelectedServiceKey.
    /// </summary>
    public class GenericServiceItem
    {
        public string Name { get; set; }
    }
}
