/*
 * Notice validation results; any value but IsValid names the failed check.
 */
namespace Ixritec.ApplicationLayer.Notices
{
	public enum NoticeValidationResult
	{
		IsValid,
		EmptySubject,
		SalesTeamNotMatchingUserAndCustomer,
		ValidTillIsFromPast,
	}
}
