/*
 * Gives the application layer access to one customer's notices. The business notice collection for
 * that customer and the session's current user is fetched on first use and then reused. Every
 * Notice this class creates gets RaiseCollectionChangedEvent as its callback. Saves, removals and
 * reads on any of them therefore raise CollectionChanged, which is posted to the UI context.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Blo=Ixritec.BusinessLayer.Notices;
using NoticesData = Ixritec.ApplicationLayer.Notices.Data;

namespace Ixritec.ApplicationLayer.Notices
{
    public class NoticePresenter
    {
        private readonly Customers.Customer _customer;
        private Blo.NoticeCollection _noticeCollection;

        internal NoticePresenter(Customers.Customer customer)
        {
            _customer = customer;
        }

        public event EventHandler<NoticesData.NoticeCollectionChangedEventArgs> CollectionChanged;

        private Blo.NoticeCollection NoticeCollection
        {
            get
            {
                if (_noticeCollection == null)
                {
                    // Fetched with the user who is current at first access. Later calls reuse that
                    // collection.
                    _noticeCollection = _customer.BlCustomer.GetNotices(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                }
                return _noticeCollection;
            }
        }

        /// <summary>
        /// Each call reloads the items and builds new Notice wrappers. Wrappers from different
        /// calls are separate objects but compare equal by internal id.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<Notice>> GetNoticeCollectionAsync()
        {
            Core.Presenters.CollectionPresenter<Notice> collectionPresenter = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                NoticeCollection.LoadItems();
                var noticeCollection = new List<Notice>();
                foreach (var noticeItem in NoticeCollection)
                {                    
                    noticeCollection.Add(new Notice(noticeItem, RaiseCollectionChangedEvent));
                }
                collectionPresenter = new Core.Presenters.CollectionPresenter<Notice>(noticeCollection);
            });

            return collectionPresenter;
        }

        /// <summary>
        /// The new notice reports Add through the callback when it is first saved, because it is
        /// still new at that point.
        /// </summary>
        public async Task<Notice> CreateNewNoticeAsync()
        {
            Notice noticeForm = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var newNotice = NoticeCollection.CreateNewNotice();
                noticeForm = new Notice(newNotice, RaiseCollectionChangedEvent);
            });

            return noticeForm;
        }

        private void RaiseCollectionChangedEvent(Notice notice, NoticesData.NoticeCollectionAction action)
        {
            // The handler is copied before the null check. The event then runs later on the UI
            // context, not on the caller's thread.
            var handler = CollectionChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new NoticesData.NoticeCollectionChangedEventArgs(notice, action));
                });
            }
        }
    }
}
