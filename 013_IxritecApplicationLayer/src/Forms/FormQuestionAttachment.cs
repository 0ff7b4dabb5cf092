/*
 * Represents an attachment of a form question, built either from an existing business attachment
 * or from a blob file. A file-based instance creates a business attachment named after the file
 * and caches the file. GetAttachmentFileAsync loads the blob by the business attachment's FileName
 * only while nothing is cached, then reuses that file.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Attachments;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.BusinessLayer;

namespace Ixritec.ApplicationLayer.Forms
{
    public class FormQuestionAttachment : AttachmentBase
    {
        private readonly BusinessLayer.Forms.FormQuestionAttachment _fromQuestionAttachment;
        private BlobFile _attachmentBlobFile;

        internal FormQuestionAttachment(BusinessLayer.Forms.FormQuestionAttachment fromQuestionAttachment)
        {
            _fromQuestionAttachment = fromQuestionAttachment;
        }

        internal FormQuestionAttachment(BlobFile file)
        {
            _fromQuestionAttachment = new BusinessLayer.Forms.FormQuestionAttachment(file.Name);
            _attachmentBlobFile = file;
        }

        public override string Name
        {
            get { return _fromQuestionAttachment.Name; }
        }

        /// <summary>
        /// loadData only affects the first load; once a file is cached, later calls return it
        /// whatever loadData is, so a first call with false keeps the file as it was loaded then.
        /// </summary>
        public override async Task<BlobFile> GetAttachmentFileAsync(bool loadData = true)
        {
            if (_attachmentBlobFile == null)
            {
                _attachmentBlobFile = await BlobFile.LoadExistingFileAsync(_fromQuestionAttachment.FileName,loadData);
            }
            return _attachmentBlobFile;
        }

        internal BusinessLayer.Forms.FormQuestionAttachment FormQuestionAttachmentBl
        {
            get { return _fromQuestionAttachment; }
        }
    }
}
