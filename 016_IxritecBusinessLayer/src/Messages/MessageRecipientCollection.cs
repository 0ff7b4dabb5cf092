/*
 * Lists the recipients of one message. The key column is USR_ID, so the keys,
 * GetMessageRecipient's argument and Load's primaryKey are all user ids. Each key becomes a
 * MessageRecipient checked against the owning message.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Messages
{
    public class MessageRecipientCollection : BusinessObjectCollection<int, MessageRecipient>
    {
        /// <summary>
        /// Starts with and, so it is appended to the other conditions and limits rows to this
        /// message.
        /// </summary>
        private const string OnlyMessageStatement = @"
         and MessageRecipient.MSG_ID = @messageId";

        private readonly IMessage _message;

        internal MessageRecipientCollection(IMessage message) :
            base("USR_ID",
                "MessageRecipient",
                OnlyMessageStatement,
                new DbIntParameter("messageId", message.MessageInternalId))
        {
            _message = message;
        }

        public MessageRecipient GetMessageRecipient(int userInternalId) => GetObjectByInternalId(userInternalId);

        public MessageRecipient GetMessageRecipientAtIndex(int index) => GetObjectAtIndex(index);

        protected override MessageRecipient Load(int primaryKey) => new MessageRecipient(_message, primaryKey);
    }
}
