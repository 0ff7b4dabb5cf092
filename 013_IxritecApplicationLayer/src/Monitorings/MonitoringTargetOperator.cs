/*
 * Target comparison: greater than or equal, or less than or equal.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	public enum MonitoringTargetOperator
	{
		MoreOrEqual,
		LessOrEqual,
	}
}
