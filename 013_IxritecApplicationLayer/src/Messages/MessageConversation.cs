/*
 * Groups the messages of one conversation and tracks its latest message, from which the subject,
 * date, internal id and participants are derived. CreateNewMessageAsync gives each new draft a
 * callback that appends the sent message, makes it the last message and raises NewMessageSent.
 * Participants are computed once on the custom scheduler and cached. The attachment check asks
 * each message in turn.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Users;
using System.Threading.Tasks;
using System.Linq;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using System;

namespace Ixritec.ApplicationLayer.Messages
{
    public class MessageConversation
    {
        private readonly List<MessageBase> _messages;
        private readonly MessagesRepository _messagesRepository;

        /// <summary>
        /// Participants cache, filled by the first GetParticipantsAsync call and not refreshed when
        /// a new message is sent.
        /// </summary>
        private List<User> _participiants;
        private MessageBase _lastMessage;

        internal MessageConversation(List<MessageBase> messages, MessageBase lastMessage)
        {
            _messages = messages;
            _lastMessage = lastMessage;

            _messagesRepository = new MessagesRepository();
        }

        public string Subject { get { return _messagesRepository.GetPlainSubject(_lastMessage); } }

        public DateTime LastDateSent { get { return _messagesRepository.GetMessageDateSent(_lastMessage.BlMessage); } }

        public MessageBase LastMessage { get { return _lastMessage; } }

        /// <summary>
        /// Counts received messages not yet marked read; sent messages and drafts never count.
        /// </summary>
        public int UnreadedMessagesCount { get { return _messages.Where(IsMessageUnread).Count(); } }

        public CollectionPresenter<MessageBase> Messages { get { return new CollectionPresenter<MessageBase>(_messages); } }
        internal int LastMessageInternalId { get { return _messagesRepository.GetMessageInternalId(_lastMessage.BlMessage); } }

        public async Task<CollectionPresenter<User>> GetParticipantsAsync()
        {
            if (_participiants == null)
            {
                await CustomTaskScheduler.Schedule(() => { _participiants = GetParticipiants(); });
            }

            return new CollectionPresenter<User>(_participiants);
        }

        /// <summary>
        /// Returns true at the first sent or received message that has an attachment. Drafts are
        /// skipped, and an empty conversation yields false.
        /// </summary>
        public async Task<bool> GetHasAnyAttachmentsAsync()
        {
            foreach (var message in _messages)
            {
                CollectionPresenter<MessageAttachment> attachmentsCollection = null;
                if (message is SentMessage)
                {
                    attachmentsCollection = await ((SentMessage)message).GetAttachmentCollectionAsync();
                }
                else if (message is ReceivedMessage)
                {
                    attachmentsCollection = await ((ReceivedMessage)message).GetAttachmentCollectionAsync();
                }

                if (attachmentsCollection != null)
                {
                    if (attachmentsCollection.Count > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public async Task<MessageConversationDraft> CreateNewMessageAsync()
        {
            MessageConversationDraft result = null;
            await CustomTaskScheduler.Schedule(() => {
                // NewMessageSentInConversation is handed to the draft as the callback that updates
                // this conversation.
                result = MessageConversationDraft.Create(this, NewMessageSentInConversation);
            });

            return result;
        }

        public bool IsMessageUnread(MessageBase messageBase)
        {
            ReceivedMessage receivedMessage = messageBase as ReceivedMessage;

            if (receivedMessage == null)
            {
                return false;
            }

            return !receivedMessage.Read;
        }

        public event EventHandler<NewMessageSentEventArgs> NewMessageSent;

        internal List<User> GetParticipiants()
        {
            return _messagesRepository.GetParticipiants(_lastMessage.BlMessage);
        }
    
        protected virtual void OnNewMessageSent(NewMessageSentEventArgs e)
        {
            // Copying the delegate to a local before the null check stops a concurrent unsubscribe
            // from causing a null invocation.
            var handler = NewMessageSent;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// The last message and the list are updated before the event fires, so handlers already
        /// see the new state.
        /// </summary>
        private void NewMessageSentInConversation(MessageBase sentMessage)
        {
            _lastMessage = sentMessage;

            _messages.Add(sentMessage);
            OnNewMessageSent(new NewMessageSentEventArgs(sentMessage));
        }
    }
}
