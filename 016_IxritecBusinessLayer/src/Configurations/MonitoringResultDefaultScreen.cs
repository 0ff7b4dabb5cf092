/*
 * Which monitoring result screen comes first: MonitoringDetail, the zero default, or Realograms.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum MonitoringResultDefaultScreen
    {
        MonitoringDetail = 0,
        Realograms = 1,
    }
}
