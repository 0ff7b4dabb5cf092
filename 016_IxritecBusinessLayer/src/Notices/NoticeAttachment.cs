/*
 * Holds the display name and storage file name of one notice attachment, either read from the
 * NoticeAttachment table or created in memory. The loading constructor matches on both the notice
 * id and the attachment id, so an attachment that belongs to another notice is not found. The
 * in-memory constructor leaves NoticeAttachmentInternalId null, and NoticeAttachmentCollection
 * relies on that to tell unsaved attachments from stored ones.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Notices
{
    public class NoticeAttachment
    {
        private const string NoticeAttachmentStatement =
         @"
         select NoticeAttachment.NA_ID as NoticeAttachmentInternalId,
                NoticeAttachment.NA_Name as Name,
                NoticeAttachment.NA_StorageFileName as FileName
           from NoticeAttachment
          where NoticeAttachment.NTC_ID = @noticeId
            and NoticeAttachment.NA_ID = @attachmentId";

        /// <summary>
        /// Throws RecordNotFoundException when the attachment does not exist for this notice.
        /// </summary>
        internal NoticeAttachment(Notice notice, int noticeAttachmentInternalId)
        {
            using (DbDataReaderRow dataReaderRow = 
                DatabaseContext.Current.Database.ExecuteQueryTopOne(NoticeAttachmentStatement,
                                                                    true,
                                                                    new DbIntParameter("noticeId", notice.NoticeInternalId),
                                                                    new DbIntParameter("attachmentId", noticeAttachmentInternalId)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        /// <summary>
        /// blobFileName becomes FileName, and no id is set until the attachment is stored.
        /// </summary>
        internal NoticeAttachment(string name, string blobFileName)
        {
            Name = name;
            FileName = blobFileName;
        }

        public int? NoticeAttachmentInternalId { get; internal set; }

        public string Name { get; internal set; }

        public string FileName { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null id column becomes 0, so a loaded attachment never looks unsaved.
            NoticeAttachmentInternalId = dataReaderRow.GetIntValue("NoticeAttachmentInternalId") ?? 0;

            Name = dataReaderRow.GetStringValue("Name", true);
            FileName = dataReaderRow.GetStringValue("FileName", true);
        }
    }
}
