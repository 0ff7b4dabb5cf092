/*
 * Base for audit entries of material that was not expected, built from a Product instead of a
 * PosMaterial. Its codelists, reserved fields and note write straight through to the
 * business-layer item instead of being buffered as in the found item. Editability depends only on
 * the constructor flag, which never changes, so it needs no change event. Each setter throws
 * InvalidOperationException when editing is off, and every getter reads the business item
 * directly.
 */
using System;
using System.Threading.Tasks;
using BlPosAudits = Ixritec.BusinessLayer.PosMaterials.PosAudits;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Forms;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public abstract class EditableNewPosAuditItem : EditablePosAuditItem
    {
        /// <summary>
        /// The same business item is handed to the base class; these properties read and write it
        /// directly, so other holders of that item see changes at once.
        /// </summary>
        private readonly BlPosAudits.EditablePosAuditItem _editablePosAuditItem;
        private readonly bool _canEditAdditionFields;

        #region Constructors

        protected EditableNewPosAuditItem(BlPosAudits.EditablePosAuditItem editablePosAuditItem, bool canEditAdditionFields, Product product, Func<EditablePosAuditItem, Task> removeAfterRevertChangesAsync, Func<EditablePosAuditItem, Task> itemSavedAsync, bool isNew, bool hideFormAnswer)
            : base(editablePosAuditItem, product, removeAfterRevertChangesAsync, itemSavedAsync, isNew, hideFormAnswer)
        {
            _editablePosAuditItem = editablePosAuditItem;
            _canEditAdditionFields = canEditAdditionFields;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Set once in the constructor and never recomputed, unlike the found item's rule, which
        /// also depends on quantities.
        /// </summary>
        public bool CanEditCodelistsReservedFieldsAndNote => _canEditAdditionFields;

        #region Interfaces

        public override PosAuditItemType Type => PosAuditItemType.New;

        #endregion Interfaces

        #region Codelist 1

        /// <summary>
        /// Each read wraps the stored business item in a new application-layer item, and each write
        /// stores only the wrapped business item, or null. Codelists 2 to 6 below follow the same
        /// pattern.
        /// </summary>
        public Codelists.CodelistItem Codelist1Value
        {
            get
            {
                if (_editablePosAuditItem.Codelist1Value == null)
                    return null;

                return new Codelists.CodelistItem(_editablePosAuditItem.Codelist1Value);
            }
            set
            {
                // The guard runs before the write, so a refused change, including a write of null,
                // leaves the business item untouched.
                CheckIfCanEditAdditionalField();
                _editablePosAuditItem.Codelist1Value = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Codelist 1

        #region Codelist 2

        public Codelists.CodelistItem Codelist2Value
        {
            get
            {
                if (_editablePosAuditItem.Codelist2Value == null)
                    return null;

                return new Codelists.CodelistItem(_editablePosAuditItem.Codelist2Value);
            }
            set
            {
                CheckIfCanEditAdditionalField();
                _editablePosAuditItem.Codelist2Value = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Codelist 2

        #region Codelist 3

        public Codelists.CodelistItem Codelist3Value
        {
            get
            {
                if (_editablePosAuditItem.Codelist3Value == null)
                    return null;

                return new Codelists.CodelistItem(_editablePosAuditItem.Codelist3Value);
            }
            set
            {
                CheckIfCanEditAdditionalField();
                _editablePosAuditItem.Codelist3Value = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Codelist 3

        #region Codelist 4

        public Codelists.CodelistItem Codelist4Value
        {
            get
            {
                if (_editablePosAuditItem.Codelist4Value == null)
                    return null;

                return new Codelists.CodelistItem(_editablePosAuditItem.Codelist4Value);
            }
            set
            {
                CheckIfCanEditAdditionalField();
                _editablePosAuditItem.Codelist4Value = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Codelist 4

        #region Codelist 5

        public Codelists.CodelistItem Codelist5Value
        {
            get
            {
                if (_editablePosAuditItem.Codelist5Value == null)
                    return null;

                return new Codelists.CodelistItem(_editablePosAuditItem.Codelist5Value);
            }
            set
            {
                CheckIfCanEditAdditionalField();
                _editablePosAuditItem.Codelist5Value = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Codelist 5

        #region Codelist 6

        public Codelists.CodelistItem Codelist6Value
        {
            get
            {
                if (_editablePosAuditItem.Codelist6Value == null)
                    return null;

                return new Codelists.CodelistItem(_editablePosAuditItem.Codelist6Value);
            }
            set
            {
                CheckIfCanEditAdditionalField();
                _editablePosAuditItem.Codelist6Value = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Codelist 6

        #region Text Field

        /// <summary>
        /// The text, integer, decimal and note setters share the same guard. Their getters are not
        /// guarded and return whatever the business item holds.
        /// </summary>
        public string TextField
        {
            get { return _editablePosAuditItem.TextField; }
            set
            {
                CheckIfCanEditAdditionalField();
                _editablePosAuditItem.TextField = value;
            }
        }

        #endregion Text Field

        #region Integer Field

        public int? IntegerField
        {
            get { return _editablePosAuditItem.IntegerField; }
            set
            {
                CheckIfCanEditAdditionalField();
                _editablePosAuditItem.IntegerField = value;
            }
        }

        #endregion Integer Field

        #region Decimal Field

        public decimal? DecimalField
        {
            get { return _editablePosAuditItem.DecimalField; }
            set
            {
                CheckIfCanEditAdditionalField();
                _editablePosAuditItem.DecimalField = value;
            }
        }

        #endregion Decimal Field

        #region Note

        public string Note
        {
            get { return _editablePosAuditItem.Note; }
            set
            {
                CheckIfCanEditAdditionalField();
                _editablePosAuditItem.Note = value;
            }
        }

        #endregion Note

        #endregion Properties

        #region Protected Methods

        /// <summary>
        /// New material uses its own form definition, separate from the found-material and
        /// missing-material forms.
        /// </summary>
        protected override FormDefinition GetItemFormDefinition()
        {
            return _editablePosAuditItem.FormDefinitionForNewMaterial;
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Throws with no message when the constructor flag was false; callers can read
        /// CanEditCodelistsReservedFieldsAndNote first.
        /// </summary>
        private void CheckIfCanEditAdditionalField()
        {
            if (!CanEditCodelistsReservedFieldsAndNote)
                throw new InvalidOperationException();
        }

        #endregion Private Methods
    }
}
