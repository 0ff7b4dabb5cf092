/*
 * Kinds of change to a notice collection: add, remove or change.
 */
namespace Ixritec.ApplicationLayer.Notices.Data
{
	public enum NoticeCollectionAction
	{
		Add,
		Remove,
		Change,
	}
}
