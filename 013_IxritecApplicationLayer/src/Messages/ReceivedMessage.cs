/*
 * Application-layer view of a received message on top of the business-layer ReceivedMessage. The
 * read-only properties pass straight through to the business object. The async methods run their
 * business calls on CustomTaskScheduler and then wrap the results as MessageDraft,
 * MessageAttachment or User objects. Attachments and recipients are loaded again on every request,
 * and the method returns a new CollectionPresenter each time.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Messages;

namespace Ixritec.ApplicationLayer.Messages
{
    public class ReceivedMessage : MessageBase
    {
        private readonly BusinessLayer.Messages.ReceivedMessage _receivedMessage;

        internal ReceivedMessage(BusinessLayer.Messages.ReceivedMessage receivedMessage)
            : base(receivedMessage)
        {
            this._receivedMessage = receivedMessage;
        }

        public bool Read
        {
            get { return this._receivedMessage.Read; }
        }

        public DateTime DateSent
        {
            get { return this._receivedMessage.DateSent; }
        }

        public DateTime? ValidTill
        {
            get { return this._receivedMessage.ValidTill; }
        }

        /// <summary>
        /// Sets the business Read flag inside the scheduled work, so the Read property shows true
        /// once the task completes.
        /// </summary>
        public async Task MarkAsReadAsync()
        {   
            await CustomTaskScheduler.Schedule(() =>
            {
                this._receivedMessage.Read = true;
            });
        }
       
        public async Task<MessageDraft> ReplyAsync()
        {   
            MessageDraft result = null;
            BusinessLayer.Messages.MessageDraft reply = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                reply = this._receivedMessage.Reply();
            });

            // When the business layer produces no reply draft, the method returns null instead of
            // a wrapper.
            if (reply != null)
            {
                result = new MessageDraft(reply);
            }

            return result;
        }

        public async Task<CollectionPresenter<MessageAttachment>> GetAttachmentCollectionAsync()
        {
            CollectionPresenter<MessageAttachment> result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var attachmentCollection = this._receivedMessage.Attachments;
                // The collection is loaded on each call, so repeated calls reflect the current
                // stored attachments.
                attachmentCollection.LoadItems();

                var attachmentList = new System.Collections.Generic.List<MessageAttachment>();

                foreach (var attachment in attachmentCollection)
                {
                    attachmentList.Add(new MessageAttachment(attachment));
                }

                result = new CollectionPresenter<MessageAttachment>(attachmentList);
            });

            return result;
        }

        public async Task<CollectionPresenter<User>> GetRecipientCollectionAsync()
        {
            CollectionPresenter<User> result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var recipientCollection = this._receivedMessage.Recipients;
                // Recipients are loaded afresh on each call, and each one is wrapped as a User.
                recipientCollection.LoadItems();

                var recipientList = new System.Collections.Generic.List<User>();

                foreach (var attachment in recipientCollection)
                {
                    recipientList.Add(new User(attachment));
                }

                result = new CollectionPresenter<User>(recipientList);
            });

            return result;
        }
    }
}
