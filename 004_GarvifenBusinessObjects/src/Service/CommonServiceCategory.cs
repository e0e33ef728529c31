namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Names of the common service categories (CommonServiceCategoryId) for messages. The ids come
    /// from the server; none has a name in this program yet, so messages show the id alone.
    /// </summary>
    public enum CommonServiceCategory
    {
    }
}
