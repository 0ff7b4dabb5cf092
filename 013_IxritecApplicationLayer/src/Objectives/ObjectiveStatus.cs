/*
 * Objective progress with codes 0, 10 and 20 in rising order.
 */
namespace Ixritec.ApplicationLayer.Objectives
{
	public enum ObjectiveStatus
	{
		NotStarted = 0,
		InProgress = 10,
		Completed = 20,
	}
}
