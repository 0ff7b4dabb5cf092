/*
 * Represents a found audit item for material without serial numbers. It reports the expected
 * quantity and the found quantity, which is capped at the expected quantity. Any surplus or
 * shortfall is shown by a separate new or missing item that PosAudit creates over the same
 * business-layer item.
 */
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class FoundPosAuditItemWithoutSerialNumber : FoundPosAuditItem
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithoutSerialNumber _posAuditItemWithoutSerialNumber;

        internal FoundPosAuditItemWithoutSerialNumber(Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithoutSerialNumber posAuditItemWithoutSerialNumber)
            : base(posAuditItemWithoutSerialNumber)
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
        /// The smaller of the counted and expected quantities. For example, expected 5 with
        /// quantity 3 gives 3, and expected 2 with quantity 6 gives 2.
        /// </summary>
        public decimal FoundQuantity
        {
            get
            {
                decimal foundQuantity = _posAuditItemWithoutSerialNumber.ExpectedQuantity;

                if (_posAuditItemWithoutSerialNumber.Quantity < _posAuditItemWithoutSerialNumber.ExpectedQuantity)
                {
                    foundQuantity = _posAuditItemWithoutSerialNumber.Quantity;
                }

                return foundQuantity;
            }
        }
    }
}
