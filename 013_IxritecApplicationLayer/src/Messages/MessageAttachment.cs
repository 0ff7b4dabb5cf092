/*
 * Application-layer attachment of a message, wrapping a business-layer attachment record and
 * resolving its blob file lazily. One constructor wraps an existing record and leaves the blob to
 * be loaded by file name on first request. The other builds a new record from a file name and an
 * already available blob, which is then returned directly.
 */
using System;
using System.Threading.Tasks;
using BlMessages = Ixritec.BusinessLayer.Messages;
using Ixritec.ApplicationLayer.Attachments;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Messages
{
    public class MessageAttachment : AttachmentBase
    {
        private readonly BlMessages.MessageAttachment _messageAttachment;
        private BlobFile _attachmentBlobFile;

        internal MessageAttachment(BlMessages.MessageAttachment messageAttachment)
        {
            _messageAttachment = messageAttachment;
        }

        internal MessageAttachment(string fileName, BlobFile file)
        {
            _messageAttachment = new BlMessages.MessageAttachment(fileName, file.Name);
            _attachmentBlobFile = file;
        }

        public override string Name { get { return _messageAttachment.Name; } }

        public override async Task<BlobFile> GetAttachmentFileAsync(bool loadData = true)
        {
            // The first load is cached, so loadData only affects the first call; later calls
            // return the same BlobFile whatever they pass.
            if (_attachmentBlobFile == null)
            {
                _attachmentBlobFile = await BlobFile.LoadExistingFileAsync(_messageAttachment.FileName, loadData);
            }

            return _attachmentBlobFile;
        }

        internal BlMessages.MessageAttachment MessageAttachmentBl { get { return _messageAttachment; } }
    }
}
