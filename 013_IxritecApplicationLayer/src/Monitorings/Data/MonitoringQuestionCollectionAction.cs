/*
 * Kinds of change to a monitoring question collection: add or remove.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Data
{
	public enum MonitoringQuestionCollectionAction
	{
		Add,
		Remove,
	}
}
