namespace Ixritec.ApplicationLayer.Messages
{
    /// <summary>
    /// One recipient of a message, a user or a whole distribution list, told apart by Type.
    /// </summary>
    public abstract class MessageRecipient
    {
        public abstract MessageRecipientType Type { get; }
    }
}
