/*
 * Recommendations download progress; None is explicitly zero, so a default value means no state
 * has been set.
 */
namespace Ixritec.ApplicationLayer.Recommendations
{
    public enum RecommendationsDownloadStatus
    {
        None = 0,
        Downloading,
        NotDownloaded,
        AllDone
    }
}
