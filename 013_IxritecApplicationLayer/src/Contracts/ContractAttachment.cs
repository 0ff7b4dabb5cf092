/*
 * Wraps a business-layer contract attachment as an application-layer attachment. Its display name
 * comes from the wrapped object's file name, and its content is loaded from blob storage by the
 * wrapped object's blob file name.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Contracts
{
    public class ContractAttachment : Attachments.AttachmentBase
    {
        public override string Name => ContractAttachmentBl.FileName;
        
        internal Ixritec.BusinessLayer.Contracts.ContractAttachment ContractAttachmentBl { get; }

        internal ContractAttachment(BusinessLayer.Contracts.ContractAttachment contractAttachment)
        {
            ContractAttachmentBl = contractAttachment;
        }

        public override async Task<BlobFile> GetAttachmentFileAsync(bool loadData=true)
        {
            return await BlobFile.LoadExistingFileAsync(ContractAttachmentBl.BlobFileName, loadData);
        }
    }
}
