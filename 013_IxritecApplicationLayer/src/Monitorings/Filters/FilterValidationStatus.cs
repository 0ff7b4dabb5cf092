/*
 * Validation filter: all items, errors only, or errors and warnings.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public enum FilterValidationStatus
	{
		All,
		ErrorOnly,
		ErrorAndWarning,
	}
}
