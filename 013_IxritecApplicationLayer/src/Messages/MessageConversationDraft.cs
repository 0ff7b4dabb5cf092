using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Messages
{
    /// <summary>
    /// Reply written inside a conversation: it takes the conversation's subject and every
    /// participant except the current user as recipients; the conversation's callback takes the
    /// sent message. A draft that starts a new conversation has only the sender set, and its
    /// callback is the presenter's.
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

        internal static MessageConversationDraft Create(Action<MessageBase> messageSent)
        {
            var draft = new MessageConversationDraft(messageSent);
            ((BusinessLayer.Messages.MessageDraft)draft.BlMessage).Sender = ApplicationSessionContext.Instance.CurrentUser.BlUser;

            return draft;
        }

        public override async Task<SentMessage> SendAsync()
        {
            var sentMessage = await base.SendAsync();
            _messageSent(sentMessage);

            return sentMessage;
        }
    }
}
