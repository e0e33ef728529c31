// Plain stand-in for DotRas (Windows RAS phone book): an empty book at the given path.
using System;
using System.Collections.Generic;
using System.IO;

namespace DotRas
{
    public enum RasPhoneBookType
    {
        User,
        AllUsers
    }

    public class RasPhoneBook : IDisposable
    {
        public string Path { get; private set; }

        /// <summary>No entry here: there is no RAS to hold one.</summary>
        public ICollection<RasEntry> Entries { get; } = new List<RasEntry>();

        public static string GetPhoneBookPath(RasPhoneBookType phoneBookType)
        {
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "rasphone.pbk");
        }

        public void Open(string phoneBookPath)
        {
            Path = phoneBookPath;
        }

        public void Dispose()
        {
        }
    }

    public class RasEntry
    {
        public string Name { get; set; }
        public RasDevice Device { get; set; }
    }
}
