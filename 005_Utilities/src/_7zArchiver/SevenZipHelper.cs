using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Utilities._7zArchiver
{
    /// <summary>Packs one file into a compressed archive in memory (zip, by SharpZipLib).</summary>
    public static class SevenZipHelper
    {
        /// <param name="entryName">Name of the file inside the archive.</param>
        /// <param name="data">Its content.</param>
        /// <param name="fileName">Name of the archive: the entry name with ".zip".</param>
        /// <param name="archiveData">The archive.</param>
        public static void CreateArhive(string entryName, byte[] data, out string fileName, out byte[] archiveData)
        {
            if (string.IsNullOrEmpty(entryName))
                throw new ArgumentException("Не задано ім'я файлу архіву.", nameof(entryName));

            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipOutputStream(memory) { IsStreamOwner = false })
                {
                    zip.SetLevel(9);
                    zip.PutNextEntry(new ZipEntry(Path.GetFileName(entryName)) { DateTime = DateTime.Now, Size = data?.Length ?? 0 });
                    if (data != null)
                        zip.Write(data, 0, data.Length);
                    zip.CloseEntry();
                }
                fileName = entryName + ".zip";
                archiveData = memory.ToArray();
            }
        }
    }
}
