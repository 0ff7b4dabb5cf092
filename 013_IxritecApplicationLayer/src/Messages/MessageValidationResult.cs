/*
 * Result of message validation: valid, or invalid because the subject or the recipient is empty.
 */
namespace Ixritec.ApplicationLayer.Messages
{
	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Messages.MessageValidationResult"/>
	/// </summary>
	public enum MessageValidationResult
	{
		IsValid,
		EmptySubject,
		EmptyRecipient
	}
}
