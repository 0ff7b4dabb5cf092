/*
 * Represents a new audit item for serial-numbered material, that is, one counted without being
 * expected. It exposes the serial number and tag number and loads the image blob on request. It
 * always passes false as the hide flag, so its form answer stays visible.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class NewPosAuditItemWithSerialNumber : NewPosAuditItem
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithSerialNumber _posAuditItemWithSerialNumber;

        internal NewPosAuditItemWithSerialNumber(Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithSerialNumber posAuditItemWithSerialNumber)
            : base(posAuditItemWithSerialNumber, false)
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
        /// Each call loads the blob named by ImageName again, and nothing is cached.
        /// </summary>
        public async Task<Ixritec.ApplicationLayer.Infrastructure.Blobs.BlobFile> GetImageAsync()
        {
            return await BlobFile.LoadExistingFileAsync(_posAuditItemWithSerialNumber.ImageName, true);
        }
    }
}
