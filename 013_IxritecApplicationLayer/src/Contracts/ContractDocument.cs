/*
 * Presents a contract document as an attachment whose name and blob file name are fixed at
 * construction. Fetching its file loads the existing blob by that name, with or without its data.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Attachments;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Contracts
{
    public class ContractDocument : AttachmentBase
    {
        private readonly string _blobFileName;

        internal ContractDocument(string name, string blobFileName)
        {
            this.Name = name;
            this._blobFileName = blobFileName;
        }

        public override string Name { get; }

        public override async Task<BlobFile> GetAttachmentFileAsync(bool loadData=true)
        {
            return await BlobFile.LoadExistingFileAsync(_blobFileName, loadData);
        }
    }
}
