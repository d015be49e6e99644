namespace DalviTec.Services
{
    /// <summary>
    /// Progress of a download. PercentComplete runs from 0 to 1; SourceBytes holds the whole body
    /// once IsFinished is true.
    /// </summary>
    public class DownloadBytesProgress
    {
        public double PercentComplete { get; set; }
        public bool IsFinished { get; set; }
        public byte[] SourceBytes { get; set; }
    }
}
