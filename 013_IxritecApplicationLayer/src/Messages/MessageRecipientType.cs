/*
 * A message goes either to a single user or to a distribution list.
 */
namespace Ixritec.ApplicationLayer.Messages
{
	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Messages.MessageRecipientType"/>
	/// </summary>
	public enum MessageRecipientType
	{
		User,
		DistributionList
	}
}
