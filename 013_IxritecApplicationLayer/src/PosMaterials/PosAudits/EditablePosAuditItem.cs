/*
 * Wraps a business-layer editable POS audit item and its product for the application layer, while
 * subclasses supply the item Type and the form definition used to build its answer. The form
 * answer is built lazily by GetFormAnswerAsync and cached in _formAnswer, guarded by
 * _isAnswerLoaded. SaveAsync and RevertChangesAsync are each allowed only while the item is still
 * new, and they report to the owner through the two callbacks passed to the constructor.
 * DisposeItem releases those callbacks, so neither method can reach the owner afterwards.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.PosMaterials;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public abstract class EditablePosAuditItem
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItem _editablePosAuditItem;
        private readonly Ixritec.ApplicationLayer.Products.Product _product;
        /// <summary>
        /// Owner callbacks are not readonly because DisposeItem clears them.
        /// </summary>
        private Func<EditablePosAuditItem, Task> _removeAfterRevertChangesAsync;
        private Ixritec.ApplicationLayer.Forms.EditableFormAnswer _formAnswer;
        /// <summary>
        /// True until SaveAsync runs, and it gates both SaveAsync and RevertChangesAsync;
        /// RevertChangesAsync leaves it true.
        /// </summary>
        private bool _isNew;
        private readonly bool _hideFormAnswer;
        /// <summary>
        /// Set once GetFormAnswerAsync has tried to build an answer, even when no form definition
        /// existed. An empty save and a revert reset it, so the answer is rebuilt on the next
        /// request.
        /// </summary>
        private bool _isAnswerLoaded;
        private Func<EditablePosAuditItem, Task> _itemSavedAsync;

        public abstract Ixritec.ApplicationLayer.PosMaterials.PosAudits.PosAuditItemType Type { get; }

        protected abstract Ixritec.BusinessLayer.Forms.FormDefinition GetItemFormDefinition();

        protected EditablePosAuditItem(Ixritec.BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItem editablePosAuditItem, Ixritec.ApplicationLayer.Products.Product product, Func<EditablePosAuditItem, Task> removeAfterRevertChangesAsync, Func<EditablePosAuditItem, Task> itemSavedAsync, bool isNew, bool hideFormAnswer)
        {
            _editablePosAuditItem = editablePosAuditItem;
            _product = product;
            _removeAfterRevertChangesAsync = removeAfterRevertChangesAsync;
            _isNew = isNew;
            _hideFormAnswer = hideFormAnswer;
            _isAnswerLoaded = false;
            _itemSavedAsync = itemSavedAsync;
        }

        internal Ixritec.BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItem BlEditablePosAuditItem
        {
            get { return _editablePosAuditItem; }
        }

        internal bool IsAnswerLoaded
        {
            get { return _isAnswerLoaded; }
            set { _isAnswerLoaded = value; }
        }

        internal Ixritec.ApplicationLayer.Forms.EditableFormAnswer FormAnswer
        {
            get { return _formAnswer; }
            set { _formAnswer = value; }
        }

        public PosMaterialSerialNumberType PosMaterialSerialNumberType
        {
            // The enum is converted by its numeric value, so the business-layer and
            // application-layer members must line up.
            get { return (Ixritec.ApplicationLayer.PosMaterials.PosMaterialSerialNumberType)_editablePosAuditItem.PosMaterialSerialNumberType; }
        }

        public Ixritec.ApplicationLayer.Products.Product Product
        {
            get { return _product; }
        }

        /// <summary>
        /// Returns null whenever the answer is hidden, even if FormAnswer was assigned. Otherwise
        /// the first call builds the answer on the scheduler and caches it. A null definition
        /// leaves _formAnswer unchanged, and because the flag is still set, the definition is not
        /// requested again.
        /// </summary>
        public async Task<Ixritec.ApplicationLayer.Forms.EditableFormAnswer> GetFormAnswerAsync()
        {
            Ixritec.ApplicationLayer.Forms.EditableFormAnswer result = null;

            if (!_hideFormAnswer)
            {
                if (!_isAnswerLoaded)
                {
                    await CustomTaskScheduler.Schedule(
                        () =>
                        {
                            Ixritec.BusinessLayer.Forms.FormDefinition itemFormDefinition = GetItemFormDefinition();
                            if (itemFormDefinition != null)
                            {
                                Ixritec.BusinessLayer.Forms.FormAnswer formAnswer = itemFormDefinition.Fill();
                                _formAnswer = new Ixritec.ApplicationLayer.Forms.EditableFormAnswer(formAnswer, new ApplicationLayer.Forms.FormDefinition(itemFormDefinition));
                            }
                        });

                    _isAnswerLoaded = true;
                }
                result = _formAnswer;
            }
            return result;
        }

        /// <summary>
        /// Allowed only while the item is new, so a second call throws InvalidOperationException.
        /// </summary>
        public async Task SaveAsync()
        {
            if (!_isNew)
            {
                throw new InvalidOperationException();
            }

            // Cleared before the callback runs, so a retry after a failing callback also throws.
            _isNew = false;

            // Only an answer with at least one filled question is written to the business-layer
            // item. Otherwise both sides are cleared and the loaded flag is reset, so the next
            // GetFormAnswerAsync builds a fresh answer from the definition.
            if (_formAnswer != null && _formAnswer.GetThatLeastOneQuestionIsFilled())
            {
                _editablePosAuditItem.FormAnswer = _formAnswer.BlFormAnswer;
            }
            else
            {
                _editablePosAuditItem.FormAnswer = null;
                FormAnswer = null;
                IsAnswerLoaded = false;
            }

            // The owner's callback runs before the subclass hook ExecuteAfterSave.
            await _itemSavedAsync(this);

            ExecuteAfterSave();
        }

        /// <summary>
        /// Only an unsaved item can be reverted, and a saved one throws InvalidOperationException.
        /// The owner's callback removes the item, and then the answer is marked for rebuilding.
        /// </summary>
        public async Task RevertChangesAsync()
        {
            if (_isNew)
            {
                await _removeAfterRevertChangesAsync(this);

                _isAnswerLoaded = false;
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        internal void InternalDispose()
        {
            DisposeItem();
        }

        protected virtual void ExecuteAfterSave()
        {
        }

        /// <summary>
        /// Overrides should call this base method so the owner's callbacks are released.
        /// </summary>
        protected virtual void DisposeItem()
        {
            _removeAfterRevertChangesAsync = null;
            _itemSavedAsync = null;
        }
    }
}
