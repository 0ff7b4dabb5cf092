/*
 * Overall validation outcome: valid, only warnings failed, or at least one error failed.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Data
{
	public enum ValidationStatus
	{
		IsValid,

		FailedOnlyWarningValidations,
		OneOrMoreErrorValidationsFailed,
	}
}
