/*
 * Position check result for ending: allowed, allowed with warning, refused.
 */
namespace Ixritec.BusinessLayer.Activities
{
	public enum EndActivityOutOfPosition
	{
		CanEnd = 0,
		CanEndWithWarning = 1,
		CannotEnd = 2
	}
}
