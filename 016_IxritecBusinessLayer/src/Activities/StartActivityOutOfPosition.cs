/*
 * Position check result for starting, mirroring EndActivityOutOfPosition's 0 to 2.
 */
namespace Ixritec.BusinessLayer.Activities
{
	public enum StartActivityOutOfPosition
	{
		CanStart = 0,
		CanStartWithWarning = 1,
		CannotStart = 2
	}
}
