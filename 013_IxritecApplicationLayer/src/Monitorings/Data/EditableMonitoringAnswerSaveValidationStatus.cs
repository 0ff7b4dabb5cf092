/*
 * Results of checking an answer before save: valid, empty, changed typologies, warnings only, or
 * errors.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Data
{
	public enum EditableMonitoringAnswerSaveValidationStatus
	{
		IsValid,
		IsEmpty,
		TypologiesWereChangedWithoutRequest,

		FailedOnlyWarningValidations,
		OneOrMoreErrorValidationsFailed,
	}
}
