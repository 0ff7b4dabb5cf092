/*
 * Reasons a personal distribution list fails validation: an empty mandatory field, or a name that
 * is already in use.
 */
namespace Ixritec.ApplicationLayer.Messages
{
	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Messages.PersonalDistributionListValidationFailure"/>
	/// </summary>
	public enum PersonalDistributionListValidationFailure
	{
		MandatoryFieldHasNoValue,
		NameIsAlreadyUsed
	}
}
