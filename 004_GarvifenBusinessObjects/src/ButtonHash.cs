using System;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// The hash of a button as last loaded, to see which buttons changed.
    /// </summary>
    public class ButtonHash
    {
        public int ButtonId { get; set; }

        public Guid Hash { get; set; }
    }
}
