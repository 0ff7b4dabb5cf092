/*
 * Represents a missing audit item for serial-numbered material. It exposes the serial number and
 * tag number from the business-layer item and always passes false as the hide flag, so its form
 * answer stays visible.
 */
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class MissingPosAuditItemWithSerialNumber : MissingPosAuditItem
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithSerialNumber _posAuditItemWithSerialNumber;

        internal MissingPosAuditItemWithSerialNumber(Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithSerialNumber posAuditItemWithSerialNumber)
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
    }
}
