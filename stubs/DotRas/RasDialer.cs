// Plain stand-in for DotRas's RasDialer (Windows RAS dialling): there is no RAS here, so every call fails.
using System;

namespace DotRas
{
    public class RasDialer : IDisposable
    {
        public string EntryName { get; set; }
        public string PhoneBookPath { get; set; }

        public void Dial()
        {
            throw new RasException("Remote Access Service is not available: " + EntryName + " is not dialled");
        }

        public void Dispose()
        {
        }
    }
}
