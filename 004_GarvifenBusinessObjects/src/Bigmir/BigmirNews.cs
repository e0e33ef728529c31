namespace Garvifen.BusinessObjects.Bigmir
{
    /// <summary>
    /// A news item shown on the idle screen.
    /// </summary>
    public class BigmirNews
    {
        public string CategoryName { get; set; }

        public string NewsText { get; set; }
    }
}
