/*
 * Represents a missing audit item for material without serial numbers. It reports the expected
 * quantity and how much of it was not counted. PosAudit creates it with a hidden form answer when
 * a found item also covers the same business-layer item.
 */
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class MissingPosAuditItemWithoutSerialNumber : MissingPosAuditItem
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithoutSerialNumber _posAuditItemWithoutSerialNumber;

        internal MissingPosAuditItemWithoutSerialNumber(Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithoutSerialNumber posAuditItemWithoutSerialNumber, bool hideFormAnswer)
            : base(posAuditItemWithoutSerialNumber, hideFormAnswer)
        {
            _posAuditItemWithoutSerialNumber = posAuditItemWithoutSerialNumber;
        }

        public decimal TotalQuantity
        {
            get
            {
                return _posAuditItemWithoutSerialNumber.ExpectedQuantity;
            }
        }

        /// <summary>
        /// Expected minus counted, for example 5 − 3 = 2, or 5 when nothing was counted. PosAudit
        /// creates this item only when the expected quantity exceeds the counted one, so the result
        /// is positive there.
        /// </summary>
        public decimal MissingQuantity
        {
            get
            {
                return _posAuditItemWithoutSerialNumber.ExpectedQuantity - _posAuditItemWithoutSerialNumber.Quantity;
            }
        }
    }
}
