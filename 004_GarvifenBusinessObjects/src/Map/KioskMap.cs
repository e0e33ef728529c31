using System;
using System.IO;

namespace Garvifen.BusinessObjects.Map
{
    [Serializable]
    public class KioskMap
    {
        /// <summary>The map picture shown on the start page.</summary>
        public FileInfo Image { get; set; }
    }
}
