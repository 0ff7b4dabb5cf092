/*
 * Saves or reverts every editable field of an order draft's field groups, then updates draft state
 * that depends on what changed. Both operations run their field loops inside
 * CustomTaskScheduler.Schedule. They walk the same groups collection that is also given to the
 * base presenter. Saving tracks whether a commitment field (budget, amount or note) changed, to
 * decide on revalidation, and rebuilds products when the header change affected them. Reverting
 * singles out the wholesaler and delivery-date fields, because their changes drive product
 * follow-ups that run after the scheduled work finishes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Represents a presenter for fields of the order draft.
    /// </summary>    
    public class EditableOrderDraftFieldsPresenter : EditableFieldsPresenter
    {
        #region Fields

        /// <summary>
        /// The same collection handed to the base constructor, kept here so save and revert can
        /// walk every field.
        /// </summary>
        private readonly CollectionPresenter<FieldGroup> _groups;
        private readonly EditableOrderDraft _editableOrderDraft;

        #endregion


        #region Construction


        /// <summary>
        /// Initializes an instance of the presenter.
        /// </summary>
        /// <param name="groups">The groups of fields.</param>
        /// <param name="editableOrderDraft">The editable order draft object.</param>
        public EditableOrderDraftFieldsPresenter(CollectionPresenter<FieldGroup> groups, 
                                                 EditableOrderDraft editableOrderDraft) : base(groups)
        {
            _groups = groups;
            _editableOrderDraft = editableOrderDraft;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Gets a value indicating whether user should be asked for confirmation that the order's existing products 
        /// will be removed when saving the order (e.g. because of change of a wholesaler from order header).
        /// </summary>
        public bool AskForSaveConfirmationAsOrderedProductsRemoved
        {
            get
            {
                // Reads straight through to the business-layer draft, so the value reflects the
                // current header state and is not cached here.
                return _editableOrderDraft.BlOrderDraft.AreSomeOrderedProductsRemovedBasedOnChangedOrderHeader;
            }
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Saves the changes.
        /// </summary>
        /// <returns>The task.</returns>
        public async override Task SaveAsync()
        {
            bool commintmentChanged = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (FieldGroup fieldGroup in _groups)
                {
                    foreach (FieldBase field in fieldGroup.Fields)
                    {
                        if (!field.IsReadOnly)
                        {
                            EditableFieldBase editableField = (EditableFieldBase)field;

                            // Only a true result from Save lets a field count toward the
                            // commitment check.
                            if (editableField.Save())
                            {
                                // Once a commitment field has been seen, the type checks are
                                // skipped, but every remaining field is still saved.
                                if (!commintmentChanged && IsCommitmentField(editableField))
                                {
                                    commintmentChanged = true;
                                }
                            }
                        }
                    }
                }

                // Revalidation runs once after all fields are saved, not once per changed field.
                if (commintmentChanged)
                {
                    _editableOrderDraft.RefreshAutomaticValidationIfNeeded();
                }

                // The order of steps matters: available products are re-initialised first, then
                // cached items are cleared, and only then are the change events raised.
                if (_editableOrderDraft.BlOrderDraft.AreSomeProductsChangedBasedOnChangedOrderHeader)
                {
                    _editableOrderDraft.BlOrderDraft.ReInitAvailableProducts();
                    _editableOrderDraft.ClearProductItems();
                    _editableOrderDraft.RaiseProductsChangedEvents();
                }
            });

            // Runs after the scheduled work completes, back in the caller's context.
            OnFieldsSaved();
        }


        /// <summary>
        /// Reverts the changes.
        /// </summary>
        /// <returns>The task.</returns>
        public async override Task RevertChangesAsync()
        {
            // These flags are set inside the scheduled lambda and read after the await.
            bool deliveryDateChanged = false;
            bool wholesalerChanged = false;
            bool raiseProductsChanged = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Results of the ordinary fields are collected so that every field is reverted
                // before any are inspected.
                List<bool> changedValues = new List<bool>();

                foreach (FieldGroup fieldGroup in _groups)
                {
                    foreach (FieldBase field in fieldGroup.Fields)
                    {
                        if (!field.IsReadOnly)
                        {
                            EditableFieldBase editableField = (EditableFieldBase)field;

                            if (editableField is WholesalerEditableField)
                            {
                                // If several wholesaler fields were present, only the result of
                                // the last one would remain.
                                wholesalerChanged = editableField.RevertChanges();
                            }
                            else if (editableField is DateEditableField dateEditableField &&
                                dateEditableField.FieldName == DateFieldName.DeliveryDate)
                            {
                                deliveryDateChanged = editableField.RevertChanges();
                            }
                            else
                            {
                                changedValues.Add(editableField.RevertChanges());
                            }
                        }
                    }                    
                }

                // The non-short-circuit | only combines results that are already computed. Any
                // change at all triggers a single revalidation.
                if (changedValues.Any(x => x) | wholesalerChanged | deliveryDateChanged)
                {
                    _editableOrderDraft.RefreshAutomaticValidationIfNeeded();
                }
            });

            if (deliveryDateChanged)
            {
                // A true result here means the campaign reset already covered the product refresh.
                raiseProductsChanged = await _editableOrderDraft.ResetCampaignFilterAsync();
            }

            // The wholesaler follow-up is skipped when the campaign reset returned true. For
            // example, if both the date and the wholesaler changed and the reset returns true,
            // only the reset runs.
            if (!raiseProductsChanged && wholesalerChanged)
            {
                await _editableOrderDraft.RaiseProductsChangedForWholesalerListingFilterAsync();
            }
        }

        #endregion
        

        #region Helpers

        private bool IsCommitmentField(EditableFieldBase editableField)
        {
            OneFromManyEditableField<Budget> editableFieldAsBudget = editableField as OneFromManyEditableField<Budget>;
            DecimalEditableField editableFieldAsDecimal = editableField as DecimalEditableField;
            TextEditableField editableFieldAsText = editableField as TextEditableField;

            // The && pairs bind tighter than ||, so each pair is a type-and-name test. For
            // example, a TextEditableField named CommitmentNote gives true, while a
            // DecimalEditableField named Quantity gives false.
            return editableFieldAsBudget != null && editableFieldAsBudget.FieldName == OneFromManyFieldName.CommitmentBudget ||
                   editableFieldAsDecimal != null && editableFieldAsDecimal.FieldName == DecimalFieldName.CommitmentAmount ||
                   editableFieldAsText != null && editableFieldAsText.FieldName == TextFieldName.CommitmentNote;
        }

        #endregion
    }
}
