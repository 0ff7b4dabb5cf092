/*
 * Saves or reverts the editable fields of one order item. Rejected items refuse both operations.
 * Saving writes every editable field and then refreshes all validation inside
 * CustomTaskScheduler.Schedule. Reverting records whether the quantity or the product package
 * changed, and runs the matching follow-ups on the item after the scheduled work ends.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Represents a presenter for fields of an order item.
    /// </summary>
    public class EditableOrderItemFieldsPresenter : EditableFieldsPresenter
    {
        #region Fields

        /// <summary>
        /// Also passed to the base presenter, and walked by both save and revert.
        /// </summary>
        private readonly CollectionPresenter<FieldGroup> _groups;
        private readonly EditableOrderItem _editableOrderItem;

        #endregion


        #region Construction


        /// <summary>
        /// Initializes an instance of the presenter.
        /// </summary>
        /// <param name="groups">The groups of fields.</param>
        /// <param name="editableOrderItem">The editable order item object.</param>
        public EditableOrderItemFieldsPresenter(CollectionPresenter<FieldGroup> groups, 
                                                 EditableOrderItem editableOrderItem) : base(groups)
        {
            _groups = groups;
            _editableOrderItem = editableOrderItem;
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Saves the changes.
        /// </summary>
        /// <returns>The task.</returns>
        public async override Task SaveAsync()
        {
            // Rejected items throw before any field is touched.
            if (_editableOrderItem.ItemType.Type == OrderItemType.Rejected)
            {
                throw new InvalidOperationException();
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (FieldGroup fieldGroup in _groups)
                {
                    foreach (FieldBase field in fieldGroup.Fields)
                    {
                        // Save's result is ignored here, unlike in the draft presenter.
                        if (!field.IsReadOnly)
                        {
                            ((EditableFieldBase)field).Save();
                        }
                    }
                }

                // Validation is refreshed after every save, whether or not any value changed.
                _editableOrderItem.RefreshAllValidation();
            });

            // Raised after the scheduled task has finished.
            OnFieldsSaved();
        }


        /// <summary>
        /// Reverts the changes.
        /// </summary>
        /// <returns>The task.</returns>
        public async override Task RevertChangesAsync()
        {
            // The same guard as in saving. A rejected item cannot be reverted.
            if (_editableOrderItem.ItemType.Type == OrderItemType.Rejected)
            {
                throw new InvalidOperationException();
            }

            // Set inside the scheduled lambda and acted on after the await.
            bool productPackageChanged = false;
            bool quantityChanged = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (FieldGroup fieldGroup in _groups)
                {
                    foreach (FieldBase field in fieldGroup.Fields)
                    {
                        if (!field.IsReadOnly)
                        {
                            EditableFieldBase editableField = (EditableFieldBase)field;

                            if (editableField is DecimalEditableField decimalEditableField &&
                                decimalEditableField.FieldName == DecimalFieldName.Quantity)
                            {
                                // The quantity follow-up must wait until every field has been
                                // reverted.
                                quantityChanged = editableField.RevertChanges();
                            }
                            else if (editableField is OneFromManyEditableField<ProductPackage> productPackageField &&
                                productPackageField.FieldName == OneFromManyFieldName.ProductPackage)
                            {
                                // A reverted unit likewise has its follow-up run after the task.
                                productPackageChanged = editableField.RevertChanges();
                            }
                            else
                            {
                                // The result is discarded, because other fields need no follow-up.
                                editableField.RevertChanges();
                            }
                        }
                    }
                }
            });

            // Quantity is handled before the unit, and both follow-ups run if both fields changed.
            if (quantityChanged)
            {
                _editableOrderItem.ExecuteAfterQuantityChanged();
            }

            // Unlike the draft presenter, reverting here does not refresh validation.
            if (productPackageChanged)
            {
                _editableOrderItem.ExecuteAfterUnitChange();
            }
        }

        #endregion
    }
}
