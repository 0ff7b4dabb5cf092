/*
 * Reasons a location fails validation: a missing area, element or product in an element, or an
 * unanswered mandatory question.
 */
namespace Ixritec.ApplicationLayer.Locations
{
	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Locations.LocationValidationFailure"/>
	/// </summary>
	public enum LocationValidationFailure
	{
		MissingArea,
		MissingElement,
		MissingProductInElement,
		MandatoryQuestionHasNoAnswer
	}
}
