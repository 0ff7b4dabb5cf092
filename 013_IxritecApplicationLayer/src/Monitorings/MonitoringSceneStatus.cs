/*
 * Scene states: not submitted, submitted or processed.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	internal enum MonitoringSceneStatus
	{
		NotSubmited,
		Submited,
		Processed,
	}
}
