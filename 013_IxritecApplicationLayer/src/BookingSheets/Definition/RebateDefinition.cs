/*
 * Read-only view of one rebate step: its minimum quantity, value and original value are read live
 * from the business-layer definition. IsReadOnly and the unit name, which the owning group passes
 * in, are fixed at construction.
 */
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public abstract class RebateDefinition
    {
        private readonly Ixritec.BusinessLayer.BookingSheets.Definition.RebateDefinition _rebateDefinition;
        private readonly string _unitName;

        internal RebateDefinition(Ixritec.BusinessLayer.BookingSheets.Definition.RebateDefinition rebateDefinition, string unitName)
        {
            _rebateDefinition = rebateDefinition;
            _unitName = unitName;
            IsReadOnly = rebateDefinition.IsReadOnly;
        }

        public string UnitName => _unitName;

        public decimal MinQty => _rebateDefinition.MinQty;

        public decimal Value => _rebateDefinition.Value;

        public bool IsReadOnly { get; private set; }

        public decimal OriginalValue => _rebateDefinition.OriginalValue;
    }
}
