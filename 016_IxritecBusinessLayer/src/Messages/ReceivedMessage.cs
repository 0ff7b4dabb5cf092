/*
 * A message as seen by one receiving user, loaded by a single query that also reads that user's
 * read flag. The constructor fills the fields from the row, then sets up recipients, attachments
 * and the repository lazily. The sender is also resolved only on first access. Setting Read writes
 * the new value through the repository at once, and Reply asks the repository for a draft
 * answering this message on behalf of the same user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Messages.Repository;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Messages
{
    public class ReceivedMessage : IMessage
    {
        /// <summary>
        /// A left outer join, so the message loads even when the user has no recipient row;
        /// coalesce then makes Read 0.
        /// </summary>
        private const string MessageStatement = @"
         select Message.MSG_ID as MessageInternalId,
                Message.MSG_RealID as Id,
                Message.MSG_Subject as Subject,
                Message.MSG_Creator as SenderInternalId,
                Message.MSG_Body as Body,
                Message.MSG_HighPriority as HighPriority,
                Message.MSG_Created as DateSent,
                Message.MSG_Till as ValidTill,
                coalesce(MessageRecipient.MR_Read, 0) as Read 
           from Message
                left outer join MessageRecipient
                     on MessageRecipient.MSG_ID = Message.MSG_ID
                    and MessageRecipient.USR_ID = @userId
          where Message.MSG_ID = @messageId";

        private readonly Lazy<MessageRecipientCollection> _recipients;
        private readonly Lazy<MessageAttachmentCollection> _attachments;
        /// <summary>
        /// Not readonly because FillFieldsFromDataReader assigns it, and readonly fields can only
        /// be assigned in the constructor itself.
        /// </summary>
        private Lazy<User> _sender;
        private readonly Lazy<MessageRepository> _messageRepository;
        private bool _read;
        private readonly User _user;

        internal ReceivedMessage(User user, int messageInternalId)
        {
            var database = DatabaseContext.Current.Database;

            _user = user;

            using (var message1 = database.ExecuteQueryTopOne(MessageStatement, true, new DbIntParameter("userId", _user.UserInternalId), new DbIntParameter("@messageId", messageInternalId)))
            {
                if (message1 == null)
                    throw new RecordNotFoundException();
                FillFieldsFromDataReader(message1);
            }
            _recipients = new Lazy<MessageRecipientCollection>(() => new MessageRecipientCollection(this));
            _attachments = new Lazy<MessageAttachmentCollection>(() => new MessageAttachmentCollection(this));
            _messageRepository = new Lazy<MessageRepository>(() => new MessageRepository());
        }

        public int? MessageInternalId { get; internal set; }

        public string Id { get; internal set; }

        public User Sender => _sender.Value;

        public string Subject { get; internal set; }

        public string Body { get; internal set; }

        public DateTime DateSent { get; internal set; }

        public DateTime? ValidTill { get; internal set; }

        public bool IsHighPriority { get; internal set; }

        public MessageType Type => MessageType.ReceivedMessage;

        public MessageRecipientCollection Recipients => _recipients.Value;

        public MessageAttachmentCollection Attachments => _attachments.Value;

        public bool Read
        {
            get { return _read; }
            // Calls the repository's Read on every assignment, even when the value is unchanged.
            set
            {
                _read = value;
                // GetValueOrDefault maps a missing id to 0, though after loading the id is never
                // null.
                _messageRepository.Value.Read(MessageInternalId.GetValueOrDefault(),_user.UserInternalId, _read);
            }
        }

        public MessageDraft Reply() => _messageRepository.Value.Reply(this, _user);

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A NULL id becomes 0 and a NULL sent date becomes DateTime.MinValue, so neither is
            // left unset after loading.
            MessageInternalId = dataReaderRow.GetIntValue("MessageInternalId") ?? 0;
            Id = dataReaderRow.GetStringValue("Id", true);
            Subject = dataReaderRow.GetStringValue("Subject", true);
            Body = dataReaderRow.GetStringValue("Body", true);
            IsHighPriority = dataReaderRow.GetBoolValue("HighPriority").Value;
            DateSent = dataReaderRow.GetDateTimeValue("DateSent") ?? DateTime.MinValue;
            ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");

            var senderInternalId = dataReaderRow.GetIntValue("SenderInternalId");
            // Returns null rather than a User when the creator id is missing or User.CheckIfExists
            // reports no such user. The check runs only on first access to Sender.
            _sender = new Lazy<User>(() =>
             {
                 if (!senderInternalId.HasValue || !User.CheckIfExists(senderInternalId.Value))
                     return null;
                 return new User(senderInternalId.Value);
             });

            // .Value cannot fail here because the query's coalesce never yields NULL for Read.
            _read = dataReaderRow.GetBoolValue("Read").Value;
        }
    }
}
