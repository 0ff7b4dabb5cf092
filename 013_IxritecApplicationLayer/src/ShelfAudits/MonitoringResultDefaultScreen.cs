/*
 * Which screen a monitoring result opens on by default: its detail or the realograms.
 */
namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public enum MonitoringResultDefaultScreen
    {
        MonitoringDetail,
        Realograms
    }
}
