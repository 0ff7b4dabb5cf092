using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Attachments;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Monitorings
{
    /// <summary>
    /// Attachment of a monitoring definition; its file is loaded from blob storage by the stored file name.
    /// </summary>
    public class MonitoringAttachment : AttachmentBase
    {
        public override string Name => MonitoringAttachmentBl.Name;

        internal BusinessLayer.Monitorings.MonitoringAttachment MonitoringAttachmentBl { get; }

        public override async Task<BlobFile> GetAttachmentFileAsync(bool loadData = true)
        {
            return await BlobFile.LoadExistingFileAsync(MonitoringAttachmentBl.FileName, loadData);
        }

        internal MonitoringAttachment(BusinessLayer.Monitorings.MonitoringAttachment monitoringAttachment)
        {
            MonitoringAttachmentBl = monitoringAttachment;
        }
    }
}
