/*
 * Chooses which validation results are shown: warnings, errors, or both.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
	public enum ValidationResultFilterType
	{
		WarningsOnly,
		ErrorsOnly,
		WarningsOrErrors
	}
}
