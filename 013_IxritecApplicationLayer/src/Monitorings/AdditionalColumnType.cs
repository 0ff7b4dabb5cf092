/*
 * Kinds of additional monitoring columns: static or action.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	public enum AdditionalColumnType
	{
		Static,
		Action
	}
}
