/*
 * Lists the attachments of one message. The base collection gets the MSGA_ID key column, the
 * MessageAttachment table and a condition limiting rows to the message's id, and Load turns each
 * key into a MessageAttachment.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Messages
{
    public class MessageAttachmentCollection : BusinessObjectCollection<int, MessageAttachment>
    {
        private const string OnlyMessageStatement = @"
         and MessageAttachment.MSG_ID = @messageId";

        private readonly IMessage _message;

        internal MessageAttachmentCollection(IMessage message) :
            base("MSGA_ID",
                "MessageAttachment",
                OnlyMessageStatement,
                new DbIntParameter("messageId", message.MessageInternalId))
        {
            _message = message;
        }

        public MessageAttachment GetMessageAttachment(int messageAttachmentInternalId) => GetObjectByInternalId(messageAttachmentInternalId);

        public MessageAttachment GetMessageAttachmentAtIndex(int index) => GetObjectAtIndex(index);

        /// <summary>
        /// Passes the owning message so the attachment's own query also checks that the key belongs
        /// to it.
        /// </summary>
        protected override MessageAttachment Load(int primaryKey) => new MessageAttachment(_message, primaryKey);
    }
}
