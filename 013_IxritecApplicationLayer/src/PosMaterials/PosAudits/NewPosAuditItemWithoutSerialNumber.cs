/*
 * Represents a new audit item for material without serial numbers, whose Quantity is the surplus
 * of the counted quantity over the expected quantity.
 */
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class NewPosAuditItemWithoutSerialNumber : NewPosAuditItem
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithoutSerialNumber _posAuditItemWithoutSerialNumber;

        internal NewPosAuditItemWithoutSerialNumber(Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithoutSerialNumber posAuditItemWithoutSerialNumber, bool hideFormAnswer)
            : base(posAuditItemWithoutSerialNumber, hideFormAnswer)
        {
            _posAuditItemWithoutSerialNumber = posAuditItemWithoutSerialNumber;
        }

        /// <summary>
        /// Counted minus expected, for example 6 − 2 = 4, or the full count when nothing was
        /// expected.
        /// </summary>
        public decimal Quantity
        {
            get { return _posAuditItemWithoutSerialNumber.Quantity - _posAuditItemWithoutSerialNumber.ExpectedQuantity; }
        }
    }
}
