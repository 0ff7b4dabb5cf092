/*
 * Represents a file attached to a message. It is either created in memory from a display name and
 * a stored file name, or loaded from the MessageAttachment table. Loading runs one query keyed by
 * both the owning message and the attachment id, then copies the single row into the properties.
 * When no row matches, RecordNotFoundException is thrown.
 */
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Messages
{
    public class MessageAttachment
    {
        private byte[] _file;

        /// <summary>
        /// Matching on MSG_ID as well as MSGA_ID means an attachment id that belongs to a different
        /// message finds no row.
        /// </summary>
        private const string MessageAttachmentStatement = @"
         select MessageAttachment.MSGA_ID as MessageAttachmentInternalId,
                MessageAttachment.MSGA_Name as Name,
                MessageAttachment.MSGA_StorageFileName as FileName
           from MessageAttachment
          where MessageAttachment.MSG_ID = @messageId
            and MessageAttachment.MSGA_ID = @messageAttachmentId";

        /// <summary>
        /// Leaves MessageAttachmentInternalId null, which tells an attachment not yet stored apart
        /// from a loaded one.
        /// </summary>
        public MessageAttachment(string name, string blobFileName)
        {
            Name = name;
            FileName = blobFileName;
        }

        internal MessageAttachment(IMessage message, int messageAttachmentInternalId)
        {
            using (var attachment = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                MessageAttachmentStatement,
                true,
                new DbIntParameter("messageId", message.MessageInternalId),
                new DbIntParameter("messageAttachmentId", messageAttachmentInternalId)))
            {
                if (attachment == null)
                    throw new RecordNotFoundException();

                FillFieldsFromDataReader(attachment);
            }
        }

        public int? MessageAttachmentInternalId
        { get; internal set; }

        public string Name
        { get; internal set; }

        public string FileName
        { get; internal set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            MessageAttachmentInternalId = dataReaderRow.GetIntValue("MessageAttachmentInternalId");
            Name = dataReaderRow.GetStringValue("Name", true);
            FileName = dataReaderRow.GetStringValue("FileName", true);
        }
    }
}
