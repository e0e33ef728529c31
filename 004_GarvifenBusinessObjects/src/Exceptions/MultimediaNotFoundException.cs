using System;

namespace Garvifen.BusinessObjects.Exceptions
{
    /// <summary>The server has no file for the multimedia asked for.</summary>
    public class MultimediaNotFoundException : Exception
    {
        public MultimediaNotFoundException(string message) : base(message)
        {
        }
    }
}
