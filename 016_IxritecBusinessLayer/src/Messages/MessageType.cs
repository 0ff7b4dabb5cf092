/*
 * Distinguishes draft, received and sent messages; values run 0 to 2.
 */
namespace Ixritec.BusinessLayer.Messages
{
    public enum MessageType
    {
        MessageDraft,
        ReceivedMessage,
        SentMessage
    }
}
