/*
 * Models one audit entry for point-of-sale material that was found, and is the base for the
 * serial-number and quantity variants. The six codelist values, the text, integer and decimal
 * fields and the note live in private fields of this object instead of on the business-layer item.
 * Each setter first asks CanEditCodelistsReservedFieldsAndNote, which needs both the constructor
 * flag and the subclass's CanEditAdditionalFields rule. ExecuteAfterSave then copies every
 * buffered value onto the wrapped business item, so until it runs the business item keeps its
 * earlier values. The buffered fields start as null; the constructor does not read them from the
 * business item.
 */
using System;
using System.Threading.Tasks;
using BlPosAudits = Ixritec.BusinessLayer.PosMaterials.PosAudits;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Forms;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    /// <summary>
    /// Subclasses supply CanEditAdditionalFields: the serial-number variant always allows editing,
    /// and the quantity variant allows it only when more was found than expected.
    /// </summary>
    public abstract class EditableFoundPosAuditItem : EditablePosAuditItem
    {
        /// <summary>
        /// The same business item is handed to the base class; this copy gives access to the
        /// found-material form definition and is the target of ExecuteAfterSave.
        /// </summary>
        private readonly BlPosAudits.EditablePosAuditItem _editablePosAuditItem;
        /// <summary>
        /// Fixed at construction. When false, every guarded setter throws, whatever the subclass
        /// rule says.
        /// </summary>
        private readonly bool _canEditAdditionFields;
        private readonly PosMaterial _posMaterial;
        /// <summary>
        /// The six codelist fields hold business-layer items; the public properties convert to and
        /// from the application-layer wrapper on every access.
        /// </summary>
        private Ixritec.BusinessLayer.Codelists.CodelistItem _codelist1Value;
        private Ixritec.BusinessLayer.Codelists.CodelistItem _codelist2Value;
        private Ixritec.BusinessLayer.Codelists.CodelistItem _codelist3Value;
        private Ixritec.BusinessLayer.Codelists.CodelistItem _codelist4Value;
        private Ixritec.BusinessLayer.Codelists.CodelistItem _codelist5Value;
        private Ixritec.BusinessLayer.Codelists.CodelistItem _codelist6Value;
        /// <summary>
        /// Text, integer, decimal and note stay local to this object until ExecuteAfterSave writes
        /// them to the business item.
        /// </summary>
        private string _textField;
        private int? _integerField;
        private decimal? _decimalField;
        private string _note;

        #region Constructors

        /// <summary>
        /// Passes true and false to the base in the positions that the missing and new items fill
        /// from their isNew and hideFormAnswer arguments.
        /// </summary>
        protected EditableFoundPosAuditItem(BlPosAudits.EditablePosAuditItem editablePosAuditItem, bool canEditAdditionFields, PosMaterial posMaterial, Func<EditablePosAuditItem, Task> removeAfterRevertChangesAsync, Func<EditablePosAuditItem, Task> itemSavedAsync)
            : base(editablePosAuditItem, posMaterial, removeAfterRevertChangesAsync, itemSavedAsync, true, false)
        {
            _editablePosAuditItem = editablePosAuditItem;
            _canEditAdditionFields = canEditAdditionFields;
            _posMaterial = posMaterial;
        }

        #endregion Constructors

        #region Properties

        internal PosMaterial PosMaterial => _posMaterial;

        /// <summary>
        /// Both conditions must hold. For the quantity variant with expected 4 and the flag true,
        /// found 5 allows edits, while found 4 or 3 makes every guarded setter throw.
        /// </summary>
        public bool CanEditCodelistsReservedFieldsAndNote => _canEditAdditionFields && CanEditAdditionalFields();

        #region Interfaces

        public override PosAuditItemType Type => PosAuditItemType.Found;

        #endregion Interfaces

        #region Codelist 1

        /// <summary>
        /// Each read builds a new wrapper around the stored item, so two reads give equal data but
        /// different object references. Codelists 2 to 6 below follow the same pattern.
        /// </summary>
        public Codelists.CodelistItem Codelist1Value
        {
            get
            {
                if (_codelist1Value == null)
                    return null;

                return new Codelists.CodelistItem(_codelist1Value);
            }
            set
            {
                // The check runs before the store, so a refused write, including a write of null,
                // throws and leaves the old value in place.
                CheckIfCanEditAdditionalField();
                // A null wrapper clears the value; otherwise only the wrapped business-layer item
                // is kept.
                _codelist1Value = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Codelist 1

        #region Codelist 2

        public Codelists.CodelistItem Codelist2Value
        {
            get
            {
                if (_codelist2Value == null)
                    return null;

                return new Codelists.CodelistItem(_codelist2Value);
            }
            set
            {
                CheckIfCanEditAdditionalField();
                _codelist2Value = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Codelist 2

        #region Codelist 3

        public Codelists.CodelistItem Codelist3Value
        {
            get
            {
                if (_codelist3Value == null)
                    return null;

                return new Codelists.CodelistItem(_codelist3Value);
            }
            set
            {
                CheckIfCanEditAdditionalField();
                _codelist3Value = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Codelist 3

        #region Codelist 4

        public Codelists.CodelistItem Codelist4Value
        {
            get
            {
                if (_codelist4Value == null)
                    return null;

                return new Codelists.CodelistItem(_codelist4Value);
            }
            set
            {
                CheckIfCanEditAdditionalField();
                _codelist4Value = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Codelist 4

        #region Codelist 5

        public Codelists.CodelistItem Codelist5Value
        {
            get
            {
                if (_codelist5Value == null)
                    return null;

                return new Codelists.CodelistItem(_codelist5Value);
            }
            set
            {
                CheckIfCanEditAdditionalField();
                _codelist5Value = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Codelist 5

        #region Codelist 6

        public Codelists.CodelistItem Codelist6Value
        {
            get
            {
                if (_codelist6Value == null)
                    return null;

                return new Codelists.CodelistItem(_codelist6Value);
            }
            set
            {
                CheckIfCanEditAdditionalField();
                _codelist6Value = value == null ? null : value.BlCodelistItem;
            }
        }

        #endregion Codelist 6

        #region Text Field

        /// <summary>
        /// Text, integer, decimal and note use the same guard as the codelists, but their getters
        /// are never guarded.
        /// </summary>
        public string TextField
        {
            get { return _textField; }
            set
            {
                CheckIfCanEditAdditionalField();
                _textField = value;
            }
        }

        #endregion Text Field

        #region Integer Field

        public int? IntegerField
        {
            get { return _integerField; }
            set
            {
                CheckIfCanEditAdditionalField();
                _integerField = value;
            }
        }

        #endregion Integer Field

        #region Decimal Field

        public decimal? DecimalField
        {
            get { return _decimalField; }
            set
            {
                CheckIfCanEditAdditionalField();
                _decimalField = value;
            }
        }

        #endregion Decimal Field

        #region Note

        public string Note
        {
            get { return _note; }
            set
            {
                CheckIfCanEditAdditionalField();
                _note = value;
            }
        }

        #endregion Note

        #endregion Properties

        #region Protected Methods

        /// <summary>
        /// Found items use the business item's found-material form, while missing and new items
        /// pick their own form definitions.
        /// </summary>
        protected override FormDefinition GetItemFormDefinition()
        {
            return _editablePosAuditItem.FormDefinitionForFoundPosMaterial;
        }

        /// <summary>
        /// Copies every buffered value, nulls included, so a value that was never set overwrites
        /// whatever the business item held.
        /// </summary>
        protected override void ExecuteAfterSave()
        {
            _editablePosAuditItem.Codelist1Value = _codelist1Value;
            _editablePosAuditItem.Codelist2Value = _codelist2Value;
            _editablePosAuditItem.Codelist3Value = _codelist3Value;
            _editablePosAuditItem.Codelist4Value = _codelist4Value;
            _editablePosAuditItem.Codelist5Value = _codelist5Value;
            _editablePosAuditItem.Codelist6Value = _codelist6Value;

            _editablePosAuditItem.Note = _note;
            _editablePosAuditItem.TextField = _textField;
            _editablePosAuditItem.IntegerField = _integerField;
            _editablePosAuditItem.DecimalField = _decimalField;
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Throws InvalidOperationException with no message. Callers can read
        /// CanEditCodelistsReservedFieldsAndNote first to avoid the exception.
        /// </summary>
        private void CheckIfCanEditAdditionalField()
        {
            if (!CanEditCodelistsReservedFieldsAndNote)
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Each subclass's own rule; it is combined with the constructor flag in
        /// CanEditCodelistsReservedFieldsAndNote.
        /// </summary>
        protected abstract bool CanEditAdditionalFields();

        #endregion Private Methods
    }
}
