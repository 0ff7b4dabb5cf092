/*
 * Keyword strings used to join filter conditions with logical or/and.
 */
namespace Ixritec.ApplicationLayer.Gamification.Filters
{
	internal class GamificationFilterConst
	{
		internal const string LogicalOr = "or";
		internal const string LogicalAnd = "and";
	}
}
