using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Messages
{
    /// <summary>
    /// Message conversations of one user. Conversations hidden from notifications are kept in the
    /// application settings group "HiddenMessageConversationsForNotification", one key per
    /// conversation, prefixed with the user's internal id.
    /// </summary>
    public class MessageConversationPresenter
    {
        private const string HiddenConversationsGroup = "HiddenMessageConversationsForNotification";

        private readonly User _user;
        private readonly IApplicationSettings _hiddenConversationsSettings;
        private readonly MessagesRepository _messagesRepository;

        internal MessageConversationPresenter(User user)
        {
            _user = user;
            _hiddenConversationsSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup(HiddenConversationsGroup);
            _messagesRepository = new MessagesRepository();
        }

        public event EventHandler<NewConversationCreatedEventArgs> NewConversationCreated;

        /// <summary>
        /// The received and sent messages of the user, grouped by their subject without "Re: "
        /// prefixes and by their participants; each conversation holds its messages oldest first,
        /// and the conversation with the newest message comes first.
        /// </summary>
        public async Task<CollectionPresenter<MessageConversation>> GetMessageConversationsAsync()
        {
            var conversations = new List<MessageConversation>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var messages = new List<MessageBase>();
                var receivedMessages = _user.BlUser.ReceivedMessages;
                receivedMessages.LoadItems();
                messages.AddRange(receivedMessages.Select(MessageBase.Create));
                var sentMessages = _user.BlUser.SentMessages;
                sentMessages.LoadItems();
                messages.AddRange(sentMessages.Select(MessageBase.Create));

                foreach (var conversationMessages in messages.GroupBy(x => new
                         {
                             Subject = _messagesRepository.GetPlainSubject(x),
                             Participants = string.Join(",", _messagesRepository.GetParticipiants(x.BlMessage).Select(user => user.UserInternalId).OrderBy(id => id))
                         }))
                {
                    var orderedMessages = conversationMessages.OrderBy(x => _messagesRepository.GetMessageDateSent(x.BlMessage)).ToList();
                    conversations.Add(new MessageConversation(orderedMessages, orderedMessages.Last()));
                }
            });

            return new CollectionPresenter<MessageConversation>(conversations.OrderByDescending(x => x.LastDateSent).ToList());
        }

        /// <summary>
        /// Draft of the first message of a new conversation; once it is sent, the conversation is
        /// reported by NewConversationCreated.
        /// </summary>
        public async Task<MessageConversationDraft> CreateNewConversationAsync()
        {
            MessageConversationDraft result = null;
            await CustomTaskScheduler.Schedule(() => {
                result = MessageConversationDraft.Create(NewConversationMessageSent);
            });

            return result;
        }

        /// <summary>
        /// After a synchronization every conversation of the user is shown in notifications again.
        /// </summary>
        internal void RemoveAllHiddenMessageConversationsForNotification()
        {
            foreach (var key in _hiddenConversationsSettings.GetSettingKeysStartingOn(GetUserPrefix()).ToList())
            {
                _hiddenConversationsSettings.DiscardSetting(key);
            }
        }

        protected virtual void OnNewConversationCreated(NewConversationCreatedEventArgs e)
        {
            var handler = NewConversationCreated;
            if (handler != null)
                handler(this, e);
        }

        private void NewConversationMessageSent(MessageBase sentMessage)
        {
            OnNewConversationCreated(new NewConversationCreatedEventArgs(new MessageConversation(new List<MessageBase> { sentMessage }, sentMessage)));
        }

        private string GetUserPrefix()
        {
            return _user.UserInternalId + "_";
        }
    }
}
