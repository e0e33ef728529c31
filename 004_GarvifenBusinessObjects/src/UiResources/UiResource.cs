using System;
using Garvifen.BusinessObjects.Media;

namespace Garvifen.BusinessObjects.UiResources
{
    /// <summary>
    /// A UI image overridden by the server for a period and skin (OVERRIDE_RESOURCES row).
    /// </summary>
    public class UiResource
    {
        public int Id { get; set; }

        public string Key { get; set; }

        public int MultimediaId { get; set; }

        public Multimedia Multimedia { get; set; }

        public DateTime? TimeFrom { get; set; }

        public DateTime? TimeTo { get; set; }

        public string SkinName { get; set; }
    }
}
