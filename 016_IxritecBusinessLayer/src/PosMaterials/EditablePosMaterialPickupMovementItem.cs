/*
 * Shared base for pickup items: it keeps the serial-number kind supplied by the concrete subclass
 * and adds a per-item reason chosen from one codelist whose options are shared by every item.
 */
using System;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.PosMaterials
{
    public abstract class EditablePosMaterialPickupMovementItem : EditablePosMaterialMovementItem
    {
        private readonly PosMaterialSerialNumberType _posMaterialSerialNumberType;

        protected EditablePosMaterialPickupMovementItem(PosMaterialMovementType posMaterialMovementType,
            int posMaterialMovementItemInternalId, PosMaterial posMaterial,
            PosMaterialSerialNumberType posMaterialSerialNumberType)
            : base(posMaterialMovementType, posMaterialMovementItemInternalId, posMaterial)
        {
            _posMaterialSerialNumberType = posMaterialSerialNumberType;
        }

        public override PosMaterialSerialNumberType PosMaterialSerialNumberType
        {
            get { return _posMaterialSerialNumberType; }
        }

        /// <summary>
        /// Static, so the reason options are loaded once on first read and then shared by all items
        /// of every movement.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> ReasonCollection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementItemReason));

        public static CodelistItemCollection ReasonPossibleValues
        {
            get { return ReasonCollection.Value; }
        }

        /// <summary>
        /// Not checked against ReasonPossibleValues here.
        /// </summary>
        public CodelistItem Reason { get; set; }
    }
}
