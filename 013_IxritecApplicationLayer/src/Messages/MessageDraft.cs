/*
 * Wraps a business-layer draft and keeps its own recipient list of users and distribution lists,
 * each added once. Subject and Body read and write the business draft directly. Recipients reach
 * the business draft only in SendAsync, which follows a fixed order: validate, expand lists into
 * distinct users, replace the business draft's recipients, then send on the custom task scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Messages
{
    /// <summary>
    /// Message that is being written and has not been sent yet.
    /// </summary>
    public class MessageDraft : MessageBase
    {
        private readonly BusinessLayer.Messages.MessageDraft _messageDraft;
        /// <summary>
        /// Application-side recipients; the business draft's Recipients is overwritten from this
        /// list only when the draft is sent.
        /// </summary>
        private readonly List<MessageRecipient> _recipients;

        internal MessageDraft() : this(new BusinessLayer.Messages.MessageDraft())
        {
        }

        internal MessageDraft(BusinessLayer.Messages.MessageDraft messageDraft) : base(messageDraft)
        {
            _messageDraft = messageDraft;
            // A reply draft comes with its recipients already in the business draft.
            _recipients = messageDraft.Recipients.Select(user => (MessageRecipient)new UserMessageRecipient(new User(user))).ToList();
        }

        /// <summary>
        /// Hides the inherited Subject with a settable one that reads and writes the business
        /// draft.
        /// </summary>
        public new string Subject { get { return _messageDraft.Subject; } set { _messageDraft.Subject = value; } }

        public string Body { get { return _messageDraft.Body; } set { _messageDraft.Body = value; } }

        /// <summary>
        /// Users and distribution lists in the order they were added, each once.
        /// </summary>
        public CollectionPresenter<MessageRecipient> Recipients { get { return new CollectionPresenter<MessageRecipient>(_recipients); } }

        public void AddRecipient(User user)
        {
            // Duplicates are sought with IsEquivalent among user recipients only, so adding the
            // same user twice leaves one entry.
            if (!_recipients.OfType<UserMessageRecipient>().Any(x => x.IsEquivalent(user)))
            {
                _recipients.Add(new UserMessageRecipient(user));
            }
        }

        public void AddRecipient(DistributionList distributionList)
        {
            if (!_recipients.OfType<DistributionListMessageRecipient>().Any(x => x.IsEquivalent(distributionList)))
            {
                _recipients.Add(new DistributionListMessageRecipient(distributionList));
            }
        }

        /// <summary>
        /// Removes the first entry equal to recipient; a recipient that is not in the list is
        /// ignored.
        /// </summary>
        public void RemoveRecipient(MessageRecipient recipient)
        {
            _recipients.Remove(recipient);
        }

        /// <summary>
        /// A subject is checked first; a distribution list without members counts as no recipient.
        /// </summary>
        public async Task<MessageValidationResult> ValidateAsync()
        {
            if (string.IsNullOrWhiteSpace(Subject))
            {
                return MessageValidationResult.EmptySubject;
            }

            foreach (var recipient in _recipients)
            {
                // Returns valid at the first user or non-empty list, so later lists are never
                // queried. With no recipients the loop falls through to EmptyRecipient. Any
                // recipient that is not a user is cast as a distribution-list recipient.
                if (recipient.Type == MessageRecipientType.User || !await ((DistributionListMessageRecipient)recipient).IsListEmptyAsync())
                {
                    return MessageValidationResult.IsValid;
                }
            }

            return MessageValidationResult.EmptyRecipient;
        }

        /// <summary>
        /// Throws InvalidOperationException naming the validation result when validation fails; the
        /// message goes to every user of the recipients once.
        /// </summary>
        public virtual async Task<SentMessage> SendAsync()
        {
            var validation = await ValidateAsync();
            if (validation != MessageValidationResult.IsValid)
            {
                throw new InvalidOperationException(validation.ToString());
            }

            var users = new List<User>();
            foreach (var recipient in _recipients)
            {
                var recipientUsers = recipient.Type == MessageRecipientType.User
                    ? new List<User> { ((UserMessageRecipient)recipient).User }
                    : (await ((DistributionListMessageRecipient)recipient).GetUsersAsync()).ToList();
                // The filter checks only users gathered from earlier recipients, so first-seen
                // order is kept: user A followed by a list of A and B gives A, B.
                users.AddRange(recipientUsers.Where(user => !users.Contains(user)).ToList());
            }

            SentMessage result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Clearing first makes the business draft's recipients exactly the expanded users,
                // replacing any that a reply draft started with.
                _messageDraft.Recipients.Clear();
                _messageDraft.Recipients.AddRange(users.Select(user => user.BlUser));
                result = new SentMessage(_messageDraft.Send());
            });

            return result;
        }
    }
}
