/*
 * Lists a user's received or sent messages. The constructor first gives the base collection
 * conditions shared by both kinds, keeping only messages that have not expired and are not
 * assigned to a route. It then adds, by message type, a sort order, extra conditions and, for
 * received messages, a join on MessageRecipient. Load picks ReceivedMessage or SentMessage by the
 * same type, so any other MessageType value gets no extra filter and Load returns null.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Messages
{
    public class MessageCollection : BusinessObjectCollection<int, IMessage>
    {
        /// <summary>
        /// Compares dates only, in local time, so a message valid until 08:00 today still appears
        /// at 15:00 today; a message with no till date never drops out.
        /// </summary>
        private const string OnlyTillStatement = @"
         and (   (date(Message.MSG_Till,'localtime') >= date(@currentDateTimeMessage,'localtime'))
              or 
                 (Message.MSG_Till is NULL))";
        private const string FilterMessagesSentToSelfStatement = @"
         and not(Message.MSG_Creator = @currentUserId)";

        /// <summary>
        /// An inner join, so only messages where the user has a recipient row are kept.
        /// </summary>
        private const string OnlyReceivedMessageStatement = @"
         join MessageRecipient
           on MessageRecipient.MSG_ID = Message.MSG_ID
          and MessageRecipient.USR_ID = @userId";

        private const string OnlySentMessageStatement = @"
         and Message.MSG_Creator = @userId";

        private const string OnlyMessagesNotAssignetToRoute = @"
         and Message.ROU_ID is NULL";

        private readonly MessageType _messageType;
        private readonly User _user;

        internal MessageCollection(User user, MessageType messageType) : base("Message.MSG_ID",
            "Message",
            OnlyTillStatement + OnlyMessagesNotAssignetToRoute,
            new DbDateTimeParameter("currentDateTimeMessage", CurrentDateTime.Instance.Get()))
        {
            _messageType = messageType;
            _user = user;

            switch (_messageType)
            {
                case MessageType.ReceivedMessage:
                    // Ascending MR_Read puts rows with the lower read value (0, unread) first, and
                    // within each group the newest come first.
                    SetItemsOrder(new SortingDescription("MessageRecipient.MR_Read", SortingDirection.Ascending),
                        new SortingDescription("datetime(Message.MSG_Created,'localtime')", SortingDirection.Descending));
                    // Drops messages the user created, even when the user is also among their
                    // recipients.
                    AddDefaultCondition(FilterMessagesSentToSelfStatement,
                        new DbIntParameter("currentUserId", user.UserInternalId));
                    SetJoinConditionStatement(OnlyReceivedMessageStatement,
                        new DbIntParameter("userId", user.UserInternalId));
                    break;
                case MessageType.SentMessage:
                    SetItemsOrder(new SortingDescription("datetime(Message.MSG_Created,'localtime')", SortingDirection.Descending));
                    AddDefaultCondition(OnlySentMessageStatement,
                        new DbIntParameter("userId", user.UserInternalId));
                    break;
            }
        }

        public IMessage GetMessage(int messageInternalId) => GetObjectByInternalId(messageInternalId);

        public IMessage GetMessageAtIndex(int index) => GetObjectAtIndex(index);

        public new IEnumerable<int> LoadItems(MessageCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        protected override IMessage Load(int primaryKey)
        {
            IMessage retVal = null;

            switch (_messageType)
            {
                case MessageType.ReceivedMessage:
                    retVal = new ReceivedMessage(_user, primaryKey);
                    break;
                case MessageType.SentMessage:
                    retVal = new SentMessage(primaryKey);
                    break;
            }

            return retVal;
        }
    }
}
