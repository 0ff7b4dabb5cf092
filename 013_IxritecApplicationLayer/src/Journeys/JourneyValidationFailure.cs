/*
 * Reasons a journey fails validation: a missing mandatory field, another journey already in
 * progress, a mileage or date that conflicts with this journey or the previous one, failed
 * expenses, or a high distance.
 */
namespace Ixritec.ApplicationLayer.Journeys
{
	public enum JourneyValidationFailure
	{
		CarMustNotBeEmpty,
		DateMustNotBeEmpty,
		TypeMustNotBeEmpty,
		StartLocationMustNotBeEmpty,
		EndLocationMustNotBeEmpty,
		MileageAtStartMustNotBeEmpty,
		MileageAtEndMustNotBeEmpty,
		AnotherJourneyIsInProgress,
		MileageAtEndIsLessAsMileageAtStart,
		MileageAtStartIsLessAsLastJourneyMileageAtEnd,
		DateIsLessAsLastJourneyDate,
		OneOrMoreExpenseValidationsFailed,
		HighDistance
	}
}
