/*
 * A message loaded from the sender's side, with IsSent derived from whether the message still has
 * a row in TemporarySentMessages. One query fills the fields. After that, recipients and
 * attachments are created lazily and the sender is built on first access. Unlike ReceivedMessage,
 * it has no read flag or repository and does not check the sender with User.CheckIfExists before
 * constructing it.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Messages
{
    public class SentMessage : IMessage
    {
        private const string MessageStatement = @"
         select Message.MSG_ID as MessageInternalId,
                Message.MSG_RealID as Id,
                Message.MSG_Subject as Subject,
                Message.MSG_Creator as SenderInternalId,
                Message.MSG_Body as Body,
                Message.MSG_HighPriority as HighPriority,
                Message.MSG_Created as DateSent,
                Message.MSG_Till as ValidTill,
                (case when TemporarySentMessages.MSG_ID is null 
                    then 1
                    else 0
                end) as IsSent
           from Message
                left outer join TemporarySentMessages
                     on TemporarySentMessages.MSG_ID = Message.MSG_ID
          where Message.MSG_ID = @messageId";

        private readonly Lazy<MessageRecipientCollection> _recipients;
        private readonly Lazy<MessageAttachmentCollection> _attachments;
        /// <summary>
        /// Assigned in FillFieldsFromDataReader rather than in the constructor, so it cannot be
        /// readonly.
        /// </summary>
        private Lazy<User> _sender;

        internal SentMessage(int messageInternalId)
        {
            using (var message = DatabaseContext.Current.Database.ExecuteQueryTopOne(MessageStatement, true, new DbIntParameter("@messageId", messageInternalId)))
            {
                if (message == null)
                    throw new RecordNotFoundException();
                FillFieldsFromDataReader(message);
            }
            // Created after the fields are filled; the collections read this message's id when
            // first used.
            _recipients = new Lazy<MessageRecipientCollection>(() => new MessageRecipientCollection(this));
            _attachments = new Lazy<MessageAttachmentCollection>(() => new MessageAttachmentCollection(this));
        }

        public int? MessageInternalId { get; internal set; }

        public string Id { get; internal set; }

        public User Sender => _sender.Value;

        public string Subject { get; internal set; }
        public string Body { get; internal set; }
        public bool IsHighPriority { get; internal set; }

        public DateTime DateSent { get; internal set; }

        public DateTime? ValidTill { get; internal set; }

        public MessageType Type => MessageType.SentMessage;

        public MessageRecipientCollection Recipients => _recipients.Value;

        public MessageAttachmentCollection Attachments => _attachments.Value;

        public bool IsSent { get; internal set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A NULL id becomes 0 and a NULL sent date becomes DateTime.MinValue.
            MessageInternalId = dataReaderRow.GetIntValue("MessageInternalId") ?? 0;
            Id = dataReaderRow.GetStringValue("Id", true);
            Subject = dataReaderRow.GetStringValue("Subject", true);
            Body = dataReaderRow.GetStringValue("Body", true);
            // GetBoolValue is nullable here, so a NULL MSG_HighPriority makes .Value throw
            // InvalidOperationException.
            IsHighPriority = dataReaderRow.GetBoolValue("HighPriority").Value;
            DateSent = dataReaderRow.GetDateTimeValue("DateSent") ?? DateTime.MinValue;
            ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");
            // .Value does not throw here because the case expression always yields 0 or 1.
            IsSent = dataReaderRow.GetBoolValue("IsSent").Value;
            var senderInternalId = dataReaderRow.GetIntValue("SenderInternalId");
            _sender = new Lazy<User>(() =>
            {
                // Only a missing creator id gives a null sender; any id that is present is passed
                // straight to the User constructor.
                if (!senderInternalId.HasValue)
                    return null;
                return new User(senderInternalId.Value);
            });
        }
    }
}
