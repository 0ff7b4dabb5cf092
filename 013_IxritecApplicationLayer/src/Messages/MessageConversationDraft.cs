using System;

namespace Ixritec.ApplicationLayer.Messages
{
    /// <summary>
    /// Reply written inside a conversation: it takes the conversation's subject and every
    /// participant except the current user as recipients; the conversation's callback takes the
    /// sent message.
    /// </summary>
    public class MessageConversationDraft : MessageDraft
    {
        private readonly Action<MessageBase> _messageSent;

        private MessageConversationDraft(Action<MessageBase> messageSent)
        {
            _messageSent = messageSent;
        }

        internal static MessageConversationDraft Create(MessageConversation conversation, Action<MessageBase> messageSent)
        {
            var draft = new MessageConversationDraft(messageSent);
            var blDraft = (BusinessLayer.Messages.MessageDraft)draft.BlMessage;
            blDraft.Subject = conversation.LastMessage.Subject;
            blDraft.Sender = ApplicationSessionContext.Instance.CurrentUser.BlUser;
            foreach (var participant in conversation.GetParticipiants())
            {
                if (!participant.Equals(ApplicationSessionContext.Instance.CurrentUser))
                {
                    draft.AddRecipient(participant);
                }
            }

            return draft;
        }
    }
}
