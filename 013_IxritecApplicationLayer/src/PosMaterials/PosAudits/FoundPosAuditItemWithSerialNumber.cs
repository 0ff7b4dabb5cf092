/*
 * Represents a found audit item for serial-numbered material. It reads the serial number and tag
 * number straight from the business-layer item and loads the item's image as a blob on request.
 * The wrapped item is also passed to the FoundPosAuditItem base, and a typed reference is kept
 * here for the serial-number fields.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class FoundPosAuditItemWithSerialNumber : FoundPosAuditItem
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithSerialNumber _posAuditItemWithSerialNumber;

        internal FoundPosAuditItemWithSerialNumber(Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithSerialNumber posAuditItemWithSerialNumber)
            : base(posAuditItemWithSerialNumber)
        {
            _posAuditItemWithSerialNumber = posAuditItemWithSerialNumber;
        }

        public string SerialNumber
        {
            get { return _posAuditItemWithSerialNumber.SerialNumber; }
        }

        public string TagNumber
        {
            get { return _posAuditItemWithSerialNumber.TagNumber; }
        }

        /// <summary>
        /// Each call loads the blob named by ImageName through BlobFile.LoadExistingFileAsync, and
        /// nothing is cached between calls.
        /// </summary>
        public async Task<Ixritec.ApplicationLayer.Infrastructure.Blobs.BlobFile> GetImageAsync()
        {
            return await BlobFile.LoadExistingFileAsync(_posAuditItemWithSerialNumber.ImageName, true);
        }
    }
}
