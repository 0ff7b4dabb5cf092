/*
 * Base for audit entries of material that was expected but missing. It forwards the business item,
 * material, callbacks and the isNew and hideFormAnswer choices to the shared base. It adds a
 * reason and picks the missing-material form definition. Unlike the found and new items, it has no
 * guarded extra fields, and the reason can be set at any time.
 */
using Ap = Ixritec.ApplicationLayer;
using Codelists = Ixritec.ApplicationLayer.Codelists;
using System;
using System.Threading.Tasks;
using BlPosAudits = Ixritec.BusinessLayer.PosMaterials.PosAudits;
using Ixritec.ApplicationLayer.PosMaterials;
using Ixritec.BusinessLayer.Forms;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public abstract class EditableMissingPosAuditItem : EditablePosAuditItem
    {
        private readonly BlPosAudits.EditablePosAuditItem _editablePosAuditItem;
        private readonly PosMaterial _posMaterial;

        #region Constructors

        protected EditableMissingPosAuditItem(BlPosAudits.EditablePosAuditItem editablePosAuditItem, PosMaterial posMaterial, Func<EditablePosAuditItem, Task> removeAfterRevertChangesAsync, Func<EditablePosAuditItem, Task> itemSavedAsync, bool isNew, bool hideFormAnswer)
            : base(editablePosAuditItem, posMaterial, removeAfterRevertChangesAsync, itemSavedAsync, isNew, hideFormAnswer)
        {
            _editablePosAuditItem = editablePosAuditItem;
            _posMaterial = posMaterial;
        }

        #endregion Constructors

        #region Properties

        internal PosMaterial PosMaterial => _posMaterial;

        #region Interfaces

        public override PosAuditItemType Type => PosAuditItemType.Missing;

        #endregion Interfaces

        /// <summary>
        /// Each read wraps the business item's reason in a new application-layer item; writing null
        /// clears it.
        /// </summary>
        public Codelists.CodelistItem Reason
        {
            get
            {
                if (_editablePosAuditItem.Reason == null)
                    return null;

                return new Codelists.CodelistItem(_editablePosAuditItem.Reason);
            }
            set
            {
                _editablePosAuditItem.Reason = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Properties

        #region Protected Methods

        /// <summary>
        /// Selects the form that is specific to missing material, so form answers for missing items
        /// follow a different definition from found or new ones.
        /// </summary>
        protected override FormDefinition GetItemFormDefinition()
        {
            return _editablePosAuditItem.FormDefinitionForMissingPosMaterial;
        }

        #endregion Protected Methods
    }
}
