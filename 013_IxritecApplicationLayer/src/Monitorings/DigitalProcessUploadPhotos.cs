namespace Ixritec.ApplicationLayer.Monitorings
{
    /// <summary>
    /// Upload progress of the photos of one monitoring answer: the photo now being uploaded out of the total.
    /// </summary>
    public class DigitalProcessUploadPhotos
    {
        internal DigitalProcessUploadPhotos(int monitoringAnswerInternalId, int totalPhotos, int currentPhoto)
        {
            MonitoringAnswerInternalId = monitoringAnswerInternalId;
            TotalPhotos = totalPhotos;
            CurrentPhoto = currentPhoto;
        }

        public int MonitoringAnswerInternalId { get; }
        public int TotalPhotos { get; }
        public int CurrentPhoto { get; }
    }
}
