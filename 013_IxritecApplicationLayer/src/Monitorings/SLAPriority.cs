/*
 * Two SLA priority levels, Low being 0 and High 1.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	public enum SLAPriority
	{
		Low,
		High,
	}
}
