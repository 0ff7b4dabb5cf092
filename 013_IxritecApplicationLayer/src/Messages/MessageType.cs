namespace Ixritec.ApplicationLayer.Messages
{
	// The arrangement of the items is meaningful for building a list of MessageTypeImage items

	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Messages.MessageType"/>
	/// </summary>
	public enum MessageType
	{
		/// <summary>
		/// This order indexes the MessageTypeImage list. MessageDraft is 0.
		/// </summary>
		MessageDraft,
		ReceivedMessage,
		SentMessage
	}
}
