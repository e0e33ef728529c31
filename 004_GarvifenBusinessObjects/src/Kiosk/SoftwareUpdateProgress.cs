namespace Garvifen.BusinessObjects.Kiosk
{
    /// <summary>
    /// Progress of a software update run by a kiosk command, in percent per step.
    /// </summary>
    public class SoftwareUpdateProgress
    {
        public int KioskCommandID { get; set; }
        public int DownloadingDeploymentInformationProgress { get; set; }
        public int DownloadingApplicationInformationProgress { get; set; }
        public int DownloadingApplicationFilesProgress { get; set; }
        public string Message { get; set; }
    }
}
