/*
 * Import outcome codes with fixed numbers 0 to 3, Ok being 0.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Import
{
	public enum MonitoringImportResult
	{
		Ok = 0,
		NetworkError = 1,
		Error = 2,
		Cancelled = 3,
	}
}
