/*
 * Wraps a business-layer notice attachment. Its name comes from the business object, and its file
 * is loaded from blob storage by the stored file name, with loadData passed on to the loader.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Attachments;
using Blobs = Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Blo = Ixritec.BusinessLayer.Notices;

namespace Ixritec.ApplicationLayer.Notices
{
    public class NoticeAttachment : AttachmentBase
    {
        public override string Name => NoticeAttachmentBl.Name;

        internal Blo.NoticeAttachment NoticeAttachmentBl { get; }
        public override async Task<Blobs.BlobFile> GetAttachmentFileAsync(bool loadData = true)
        {
            return await Blobs.BlobFile.LoadExistingFileAsync(NoticeAttachmentBl.FileName, loadData);
        }

        internal NoticeAttachment(Blo.NoticeAttachment noticeAttachment)
        {
            NoticeAttachmentBl = noticeAttachment;            
        }
    }
}
