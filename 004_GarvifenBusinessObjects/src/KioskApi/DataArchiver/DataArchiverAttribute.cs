using System;

namespace Garvifen.BusinessObjects.KioskApi.DataArchiver
{
    /// <summary>
    /// Marks a service operation (or one of its byte-array parameters) whose data travels packed
    /// by the given archiver. Without arguments Zip is meant. gZipDataNotCompressed: the data was
    /// packed by GZip beforehand and is not compressed again.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class DataArchiverAttribute : Attribute
    {
        public DataArchiverAttribute(DataArchiver.Archiver archiver = DataArchiver.Archiver.Zip, bool gZipDataNotCompressed = false)
        {
            Archiver = archiver;
            GZipDataNotCompressed = gZipDataNotCompressed;
        }

        public DataArchiver.Archiver Archiver { get; }

        public bool GZipDataNotCompressed { get; }
    }
}
