/*
 * Holds a message being composed in memory. Callers fill the recipient and attachment lists
 * directly through the returned lists. Send checks the draft and hands it to a MessageRepository,
 * created only on the first Send, which returns the resulting SentMessage.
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

    public class MessageDraft : IMessage
    {
        private readonly List<User> _recipients;
        private readonly List<MessageAttachment> _attachments;
        private readonly Lazy<MessageRepository> _messageRepository;

        public MessageDraft()
        {
            _recipients = new List<User>();
            _attachments = new List<MessageAttachment>();
            _messageRepository = new Lazy<MessageRepository>(() => new MessageRepository());
        }

        /// <summary>
        /// Nothing in this class sets it, so within this class it stays null for a draft.
        /// </summary>
        public int? MessageInternalId { get; internal set; }

        public string Id { get; set; }

        [MandatoryField]
        public User Sender { get; set; }

        [MandatoryField]
        public string Subject { get; set; }

        public string Body { get; set; }

        [MandatoryField]
        public bool IsHighPriority { get; set; }

        public MessageType Type => MessageType.MessageDraft;

        public List<User> Recipients => _recipients;

        public List<MessageAttachment> Attachments => _attachments;

        public SentMessage Send()
        {
            // Both checks run before the repository is used, so a draft missing a mandatory field
            // or with no recipients throws InvalidOperationException and nothing is sent.
            var checkFields = new CheckFields();
            if (!checkFields.AreMandatoryFieldsFilled(this))
                throw new InvalidOperationException("Mandatory field not filled !");
            if (Recipients.Count <= 0)
                throw new InvalidOperationException("Recipient is empty !");
            return _messageRepository.Value.Send(this);
        }
    }
}
