/*
 * Wraps a business-layer notice for the application layer and runs business-layer reads and writes
 * through CustomTaskScheduler.Schedule. Each instance holds a callback from its creator. Saving,
 * removing and marking as read invoke it with Add, Change or Remove, so the owner can report the
 * change. Attachments are kept in a wrapper list that is built lazily from the business attachment
 * collection and kept in step on add, remove and revert. SaveAsync validates first and saves only
 * when the result is IsValid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Notices;
using Ixritec.NetworkStorageHashing;
using Blo = Ixritec.BusinessLayer.Notices;
using Blobs = Ixritec.ApplicationLayer.Infrastructure.Blobs;
using NoticesData = Ixritec.ApplicationLayer.Notices.Data;

namespace Ixritec.ApplicationLayer.Notices
{
    public class Notice
    {
        private readonly Blo.Notice _notice;
        private readonly ApplicationLayer.Messages.MessagesRepository _messagesRepository;
        private readonly ApplicationLayer.Infrastructure.Blobs.BlobUploader _blobUploader;
        /// <summary>
        /// Cache of attachment wrappers. It stays null until GetNoticeAttachmentCollectionAsync,
        /// AddAttachmentAsync or RevertUnsavedAttachmentChangesAsync fills it.
        /// </summary>
        private List<NoticeAttachment> _noticeAttachments;
        /// <summary>
        /// Change callback supplied by the creator. It may be null, which is why every call uses
        /// ?.Invoke.
        /// </summary>
        private Action<Notice, NoticesData.NoticeCollectionAction> _action;

        internal Notice(Blo.Notice notice, Action<Notice, NoticesData.NoticeCollectionAction> action)
        {
            _notice = notice;
            _action = action;
            _messagesRepository = new ApplicationLayer.Messages.MessagesRepository();
            _blobUploader = new ApplicationLayer.Infrastructure.Blobs.BlobUploader();
        }
        public string BodyAsHtml => _notice.Body;

        public string BodyAsPlainText
        {
            // The stored body is HTML. Reading converts it to text through the messages
            // repository, and writing wraps the given text as HTML before storing it.
            get => _messagesRepository.HtmlToText(_notice.Body);
            set => _notice.Body = _messagesRepository.WrapWithHtml(value);
        }

        public bool Read
        {
            get => _notice.Read;            
        }

        public string Id => _notice.Id;

        public string Subject
        {
            get => _notice.Subject;
            set => _notice.Subject = value;
        }

        public DateTime Created => _notice.Created;
        public DateTime? ValidFrom => _notice.ValidFrom;

        public DateTime? ValidTill
        {
            get => _notice.ValidTill;
            set => _notice.ValidTill = value;
        }

        /// <summary>
        /// Builds a new Customer wrapper on each access. Sales-team validation uses it.
        /// </summary>
        internal Customers.Customer Customer => new Customers.Customer(_notice.Customer);

        /// <summary>
        /// The flag is read inside the scheduled action, and the captured value is returned after
        /// that action completes.
        /// </summary>
        public async Task<bool> GetIsReadonlyAsync()
        {
            var isReadonly = false;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                isReadonly = _notice.IsReadOnly;
            });
            return isReadonly;
        }

        public async Task MarkAsReadAsync()
        {
            // A new notice is left untouched and no callback runs. For a notice that is not new,
            // the callback reports Change only after the scheduled write has completed.
            if (!_notice.IsNew)
            {
                await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    _notice.Read = true;
                });

                _action?.Invoke(this, NoticesData.NoticeCollectionAction.Change);
            }
        }

        /// <summary>
        /// Returns null when the business notice has no creator.
        /// </summary>
        public async Task<Users.User> GetCreatorAsync()
        {
            Users.User creator = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_notice.Creator != null)
                {
                    creator = new Users.User(_notice.Creator);
                }
            });
            return creator;
        }

        public async Task<SalesTeams.SalesTeam> GetSalesTeamAsync()
        {
            ApplicationLayer.SalesTeams.SalesTeam salesTeam = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_notice.SalesTeam != null)
                {
                    salesTeam = new ApplicationLayer.SalesTeams.SalesTeam(_notice.SalesTeam);
                }
            });
            return salesTeam;
        }

        public async Task SetSalesTeamAsync(SalesTeams.SalesTeam salesTeam)
        {
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // Passing null clears the sales team, because the null-conditional yields null.
                _notice.SalesTeam = salesTeam?.BlSalesTeam;
            });
        }

        public async Task<Core.Presenters.CollectionPresenter<NoticeAttachment>> GetNoticeAttachmentCollectionAsync()
        {
            // Attachments are loaded once and reused. Each call wraps the same cached list in a
            // new presenter.
            if (_noticeAttachments == null)
            {
                _noticeAttachments = await GetNoticeAttachments();
            }
            return new ApplicationLayer.Core.Presenters.CollectionPresenter<NoticeAttachment>(_noticeAttachments);
        }

        public async Task<NoticeAttachment> AddAttachmentAsync(string fileName, byte[] content)
        {
            // The extension is the text after the last dot. "report.final.pdf" gives "pdf",
            // "readme" has one part and gives "", and ".gitignore" gives "gitignore". The file is
            // uploaded before the attachment record is created.
            var fileNameSplit = fileName.Split('.');
            var extension = fileNameSplit.Length > 1 ? fileNameSplit[fileNameSplit.Length - 1] : "";
            var blFile = await Blobs.BlobFile.CreateNewFileAsync(_blobUploader, content,
                extension, NetworkStorageHash.ObjectType.Attachment, copy: true);

            NoticeAttachmentCollection noticeAttachmentCollection = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                noticeAttachmentCollection = _notice.Attachments;
                // Loads the business collection before adding to it, so the new item joins the
                // already loaded items.
                if (!noticeAttachmentCollection.IsLoaded)
                {
                    noticeAttachmentCollection.LoadItems();
                }
            });
            // Fills the cache before the new wrapper is appended, so the list also holds the
            // existing attachments.
            if (_noticeAttachments == null)
            {
                _noticeAttachments = await GetNoticeAttachments();
            }

            Blo.NoticeAttachment blNoticeAttachment = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                blNoticeAttachment = noticeAttachmentCollection.AddNoticeAttachment(fileName, blFile.Name);
            });

            var noticeAttachment = new NoticeAttachment(blNoticeAttachment);
            // Appending keeps the cache in step, so later presenters include the new attachment.
            _noticeAttachments.Add(noticeAttachment);
            return noticeAttachment;
        }

        /// <summary>
        /// Expects the attachment cache to have been loaded first, because the list is used without
        /// a null check.
        /// </summary>
        public void RemoveAttachment(NoticeAttachment attachment)
        {
            _noticeAttachments.Remove(attachment);
            _notice.Attachments.RemoveNoticeAttachment(attachment.NoticeAttachmentBl);
        }

        /// <summary>
        /// Reverts the business-layer attachment changes, then rebuilds the cache from the reverted
        /// collection. Wrappers handed out earlier are replaced.
        /// </summary>
        public async Task RevertUnsavedAttachmentChangesAsync()
        {
            _notice.Attachments.RevertChanges();
            _noticeAttachments = await GetNoticeAttachments();
        }

        public async Task SaveAsync()
        {
            //if error
            if ((await ValidateAsync()) != NoticeValidationResult.IsValid)
                throw new InvalidOperationException();
            
            // Captured before saving, so the callback reports Add for a notice that was new when
            // the save began, and Change otherwise.
            var isNew = _notice.IsNew;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                _notice.Save();
            });
            _action?.Invoke(this, isNew ? NoticesData.NoticeCollectionAction.Add : NoticesData.NoticeCollectionAction.Change);
        }

        public async Task RemoveAsync()
        {
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                _notice.Delete();
            });
            // Removal is reported only after the scheduled delete has completed.
            _action?.Invoke(this, NoticesData.NoticeCollectionAction.Remove);
        }

        public async Task<NoticeValidationResult> ValidateAsync()
        {
            // Checks run in order and the first failure wins: subject, then sales team, then
            // ValidTill. For example, a blank subject together with a past ValidTill returns
            // EmptySubject.
            var validationResult = NoticeValidationResult.IsValid;

            if (string.IsNullOrWhiteSpace(Subject))
            {
                validationResult = NoticeValidationResult.EmptySubject;
            }
            else if (!await IsSalesTeamMatchingUserAndCustomer())
            {
                validationResult = NoticeValidationResult.SalesTeamNotMatchingUserAndCustomer;
            }
            else if (!IsValidTillValid())
            {
                validationResult = NoticeValidationResult.ValidTillIsFromPast;
            }

            return validationResult;
        }

        public override bool Equals(object obj)
        {
            var sObj = obj as Notice;
            if (sObj == null)
                return false;
            // Two wrappers are equal when their business notices share an internal id, even if
            // they are separate objects.
            return _notice.NoticeInternalId == sObj._notice.NoticeInternalId;
        }

        private async Task<List<NoticeAttachment>> GetNoticeAttachments()
        {
            var noticeAttachments = new List<NoticeAttachment>();
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // Reloads the business items and wraps each one in a fresh NoticeAttachment.
                var blNoticeAttachments = _notice.Attachments;
                blNoticeAttachments.LoadItems();
                foreach (var noticeAttachment in blNoticeAttachments)
                {
                    noticeAttachments.Add(new NoticeAttachment(noticeAttachment));
                }
            });

            return noticeAttachments;
        }

        private async Task<bool> IsSalesTeamMatchingUserAndCustomer()
        {
            var result = false;
            var salesTeam = await GetSalesTeamAsync();
            // A notice without a sales team fails this check. Otherwise it fetches the teams for
            // the session's current user and this notice's customer and matches them with Equals.
            if (salesTeam != null)
            {
                var salesTeamPresenter = new SalesTeams.SalesTeamPresenter();
                var salesTeamForUserAndCustomer = await salesTeamPresenter.GetSalesTeamsForUserAndCustomerAsync(ApplicationSessionContext.Instance.CurrentUser, Customer);
                result = salesTeamForUserAndCustomer.Any(x => x.Equals(salesTeam));
            }
            return result;
        }

        private bool IsValidTillValid()
        {
            // A missing date passes. Otherwise only the date part is compared with today, so a
            // ValidTill of today at any time is valid and yesterday is not.
            return !ValidTill.HasValue || ValidTill.Value.Date >= DateTime.Today;
        }
    }
}
