/*
 * Wraps a business-layer sent message, passing its send status and dates straight through and
 * loading its attachments and recipients on request. Each collection method runs its load inside a
 * delegate given to CustomTaskScheduler.Schedule. That delegate wraps every business item in an
 * application-layer type and stores the list as a CollectionPresenter, which is returned after the
 * await.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Messages;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Messages
{
    public class SentMessage : MessageBase
    {
        /// <summary>
        /// The same object handed to the base constructor, kept under its sent-message type so the
        /// sent-only members can be read.
        /// </summary>
        private readonly BusinessLayer.Messages.SentMessage _sentMessage;

        internal
        SentMessage(BusinessLayer.Messages.SentMessage sentMessage) : base(sentMessage) => _sentMessage = sentMessage;

        public bool IsSent => _sentMessage.IsSent;

        public DateTime DateSent => _sentMessage.DateSent;

        public DateTime? ValidTill => _sentMessage.ValidTill;

        public async Task<CollectionPresenter<MessageAttachment>> GetAttachmentCollectionAsync()
        {
            // Assigned inside the scheduled delegate and read only after the await completes.
            CollectionPresenter<MessageAttachment> result = null;
            await CustomTaskScheduler.Schedule(() =>
                                               {
                                                   var coll = _sentMessage.Attachments;
                                                   // LoadItems runs before the loop, which wraps each
                                                   // loaded attachment in a MessageAttachment.
                                                   coll.LoadItems();
                                                   var list = new System.Collections.Generic.List<MessageAttachment>();
                                                   foreach (var messageAttachment in coll)
                                                       list.Add(new MessageAttachment(messageAttachment));
                                                   result = new CollectionPresenter<MessageAttachment>(list);
                                               });

            return result;
        }

        public async Task<CollectionPresenter<User>> GetRecipientCollectionAsync()
        {
            CollectionPresenter<User> result = null;
            await CustomTaskScheduler.Schedule(() =>
                                               {
                                                   var coll = _sentMessage.Recipients;
                                                   // Same pattern as attachments: load first, then wrap
                                                   // each recipient in a User.
                                                   coll.LoadItems();
                                                   var list = new System.Collections.Generic.List<User>();
                                                   foreach (var user in coll)
                                                       list.Add(new User(user));
                                                   result = new CollectionPresenter<User>(list);
                                               });
            return result;
        }
    }
}
