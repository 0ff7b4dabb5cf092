/*
 * Presents a business-layer POS material movement item to the application layer: each property
 * reads or writes the wrapped business item, converting codelist and product values into
 * application wrappers and enum values by cast. It also runs the edit life cycle. A flag set at
 * construction decides what RevertChangesAsync does: while it is true the item is handed to a
 * removal callback, and once SaveAsync clears it, revert calls an overridable hook instead.
 * Subclasses take snapshots and clean up through the three protected virtual hooks.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Products;

#nullable enable

namespace Ixritec.ApplicationLayer.PosMaterials {
    public abstract class EditablePosMaterialMovementItem {
        private readonly Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialMovementItem _editablePosMaterialMovementItem;
        /// <summary>
        /// Set from the constructor and cleared only by SaveAsync; decides between removal and
        /// restore on revert.
        /// </summary>
        private bool _shouldBeRemovedIfRevertChanges;
        private Func<EditablePosMaterialMovementItem, Task>? _removeAfterRevertChangesAsync;

        protected EditablePosMaterialMovementItem(Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialMovementItem editablePosMaterialMovementItem, bool shouldBeRemovedIfRevertChanges, Func<EditablePosMaterialMovementItem, Task> removeAfterRevertChangesAsync) {
            _editablePosMaterialMovementItem = editablePosMaterialMovementItem;
            _shouldBeRemovedIfRevertChanges = shouldBeRemovedIfRevertChanges;
            _removeAfterRevertChangesAsync = removeAfterRevertChangesAsync;
        }

        /// <summary>
        /// Builds a new Product wrapper on each read, so two reads return distinct objects over the
        /// same business product; null when no product is set.
        /// </summary>
        public Product? Product {
            get {
                if (_editablePosMaterialMovementItem.Product == null) {
                    return null;
                }
                return new Product(_editablePosMaterialMovementItem.Product);
            }
        }

        /// <summary>
        /// Codelist getters wrap the business item in a new CodelistItem per read; setters store
        /// the wrapped business item, and null clears the value. Codelist2Value to Codelist6Value
        /// follow the same pattern.
        /// </summary>
        public CodelistItem? Codelist1Value {
            get {
                if (_editablePosMaterialMovementItem.Codelist1Value == null) {
                    return null;
                }
                return new CodelistItem(_editablePosMaterialMovementItem.Codelist1Value);
            }
            set {
                _editablePosMaterialMovementItem.Codelist1Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem? Codelist2Value {
            get {
                if (_editablePosMaterialMovementItem.Codelist2Value == null) {
                    return null;
                }
                return new CodelistItem(_editablePosMaterialMovementItem.Codelist2Value);
            }
            set {
                _editablePosMaterialMovementItem.Codelist2Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem? Codelist3Value {
            get {
                if (_editablePosMaterialMovementItem.Codelist3Value == null) {
                    return null;
                }
                return new CodelistItem(_editablePosMaterialMovementItem.Codelist3Value);
            }
            set {
                _editablePosMaterialMovementItem.Codelist3Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem? Codelist4Value {
            get {
                if (_editablePosMaterialMovementItem.Codelist4Value == null) {
                    return null;
                }
                return new CodelistItem(_editablePosMaterialMovementItem.Codelist4Value);
            }
            set {
                _editablePosMaterialMovementItem.Codelist4Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem? Codelist5Value {
            get {
                if (_editablePosMaterialMovementItem.Codelist5Value == null) {
                    return null;
                }
                return new CodelistItem(_editablePosMaterialMovementItem.Codelist5Value);
            }
            set {
                _editablePosMaterialMovementItem.Codelist5Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem? Codelist6Value {
            get {
                if (_editablePosMaterialMovementItem.Codelist6Value == null) {
                    return null;
                }
                return new CodelistItem(_editablePosMaterialMovementItem.Codelist6Value);
            }
            set {
                _editablePosMaterialMovementItem.Codelist6Value = value == null ? null : value.BlCodelistItem;
            }
        }

        /// <summary>
        /// Converts by casting, which maps by underlying numeric value, so the application and
        /// business enums must keep matching numbers; PosMaterialMovementType works the same way.
        /// </summary>
        public PosMaterialSerialNumberType PosMaterialSerialNumberType {
            get {
                return (Ixritec.ApplicationLayer.PosMaterials.PosMaterialSerialNumberType)_editablePosMaterialMovementItem.PosMaterialSerialNumberType;
            }
        }

        public PosMaterialMovementType PosMaterialMovementType
            {
            get {
                return (Ixritec.ApplicationLayer.PosMaterials.PosMaterialMovementType)_editablePosMaterialMovementItem.PosMaterialMovementType;
            }
        }

        public string? TextField
        {
            get
            {
                return _editablePosMaterialMovementItem.TextField;
            }
            set
            {
                _editablePosMaterialMovementItem.TextField = value;
            }
        }

        public int? IntegerField
        {
            get
            {
                return _editablePosMaterialMovementItem.IntegerField;
            }
            set
            {
                _editablePosMaterialMovementItem.IntegerField = value;
            }
        }

        public decimal? DecimalField
        {
            get
            {
                return _editablePosMaterialMovementItem.DecimalField;
            }
            set
            {
                _editablePosMaterialMovementItem.DecimalField = value;
            }
        }

        public string Note {
            get {
                return _editablePosMaterialMovementItem.Note;
            }
            set {
                _editablePosMaterialMovementItem.Note = value;
            }
        }

        /// <summary>
        /// Clears the removal flag before calling the hook, so a subclass snapshotting in
        /// ExecuteAfterSave sees the item as saved and any later revert restores rather than
        /// removes.
        /// </summary>
        public async Task SaveAsync() {
            _shouldBeRemovedIfRevertChanges = false;
            ExecuteAfterSave();
        }

        /// <summary>
        /// For an unsaved item the removal callback gets this instance and is awaited; otherwise
        /// the synchronous revert hook runs, which does nothing unless a subclass overrides it.
        /// </summary>
        public async Task RevertChangesAsync() {
            if (_shouldBeRemovedIfRevertChanges) {
                await _removeAfterRevertChangesAsync!(this);
            }
            else {
                RevertAfterRevertChanges();
            }
        }

        /// <summary>
        /// Releases the removal callback first, then lets the subclass release its own references
        /// through DisposeItem.
        /// </summary>
        internal void InternalDispose() {
            _removeAfterRevertChangesAsync = null;
            DisposeItem();
        }

        protected virtual void RevertAfterRevertChanges() {
        }

        protected virtual void ExecuteAfterSave() {
        }

        protected virtual void DisposeItem() {
        }
    }
}
