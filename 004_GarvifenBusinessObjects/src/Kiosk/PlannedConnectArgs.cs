using System;

namespace Garvifen.BusinessObjects.Kiosk
{
    /// <summary>
    /// What the kiosk reports at its planned connect: time, computer, network and POS state.
    /// </summary>
    public class PlannedConnectArgs
    {
        /// <summary>
        /// Only the open cassette id is required; every other field keeps its default until it is
        /// set.
        /// </summary>
        public PlannedConnectArgs(long lastOpenCassetteId)
        {
            LastOpenCassetteId = lastOpenCassetteId;
        }

        public long LastOpenCassetteId { get; set; }
        public DateTime KioskTimeUtc { get; set; }
        public string ComputerInfo { get; set; }
        public DateTime LastTouchDate { get; set; }
        public string MachineName { get; set; }
        public string UserId { get; set; }
        public byte NetworkInterfaceType { get; set; }
        public string NetworkInterfaceName { get; set; }
        public int SignalQuality { get; set; }
        public int ModemSignalQuality { get; set; }
        public string Balance { get; set; }
        public string CellData { get; set; }
        public string PhoneNumber { get; set; }
        public string PosSerialNumber { get; set; }
    }
}
