/*
 * Lists the attachments of one notice and tracks edits that are not yet saved. The base collection
 * is given the NA_ID key, the NoticeAttachment table and a condition that limits rows to the
 * notice's id, and it calls Load to build each item by key. Adds and removals change the visible
 * items at once and are also recorded in AddedAttachments and RemovedAttachments. RevertChanges
 * undoes those records and ClearChanges forgets them. All edits are refused while the owning
 * notice is read-only.
 */
using System;
using System.Collections.Generic;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Notices
{
    public class NoticeAttachmentCollection : BusinessObjectCollection<int, NoticeAttachment>
    {
        private const string OnlyNoticeStatement =
         @"
         and NoticeAttachment.NTC_ID = @noticeId";

        private readonly Notice _notice;

        /// <summary>
        /// The notice id is read when this collection is built, which happens on the first
        /// Attachments access. For a new notice that id is still null at that point.
        /// </summary>
        internal NoticeAttachmentCollection(Notice notice)
            : base("NA_ID", "NoticeAttachment", OnlyNoticeStatement, new DbIntParameter("noticeId", notice.NoticeInternalId))
        {
            _notice = notice;

            RemovedAttachments = new List<NoticeAttachment>();
            AddedAttachments = new List<NoticeAttachment>();
        }

        public bool IsReadOnly => _notice.IsReadOnly;

        internal List<NoticeAttachment> RemovedAttachments { get; }

        internal List<NoticeAttachment> AddedAttachments { get; }

        public NoticeAttachment GetNoticeAttachment(int noticeAttachmentInternalId)
        {
            return GetObjectByInternalId(noticeAttachmentInternalId);
        }

        public NoticeAttachment GetNoticeAttachmentAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public void RemoveNoticeAttachment(NoticeAttachment attachment)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            // A stored attachment is queued for removal only once. An unsaved attachment that was
            // added is simply dropped from the added list, so it never reaches storage. In both
            // cases it leaves the visible items.
            if (attachment.NoticeAttachmentInternalId != null && !RemovedAttachments.Contains(attachment))
            {
                RemovedAttachments.Add(attachment);
            }
            else if (attachment.NoticeAttachmentInternalId == null && AddedAttachments.Contains(attachment))
            {
                AddedAttachments.Remove(attachment);
            }

            DeleteItem(attachment);
        }

        public NoticeAttachment AddNoticeAttachment(string name, string blobFileName)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            var noticeAttachment = new NoticeAttachment(name, blobFileName);

            AddedAttachments.Add(noticeAttachment);

            InsertItem(noticeAttachment);

            return noticeAttachment;
        }

        /// <summary>
        /// Puts removed items back, drops added ones, then empties both lists. For example, after
        /// adding A and removing stored B, a revert reinserts B and deletes A.
        /// </summary>
        public void RevertChanges()
        {
            foreach (NoticeAttachment removedAttachment in RemovedAttachments)
            {
                InsertItem(removedAttachment);
            }

            foreach (NoticeAttachment addedAttachment in AddedAttachments)
            {
                DeleteItem(addedAttachment);
            }

            ClearChanges();
        }

        /// <summary>
        /// Empties the pending lists without touching the visible items.
        /// </summary>
        internal void ClearChanges()
        {
            RemovedAttachments.Clear();
            AddedAttachments.Clear();
        }

        protected override NoticeAttachment Load(int primaryKey)
        {
            return new NoticeAttachment(_notice, primaryKey);
        }
    }
}
