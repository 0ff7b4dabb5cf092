/*
 * Checks an unload of products against the stock of its warehouse. Availability of non-combo
 * products is queried lazily, on the first item check, and is then reused for every later item of
 * this repository. ValidateUnload marks the whole unload as failed when any item's own Validate
 * fails. ValidateUnloadItem compares the total quantity unloaded for one product across all items
 * with that product's available quantity.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;

namespace Ixritec.BusinessLayer.Warehouses.Repository
{
    internal class ValidationRepository
    {
        #region Constants and Fields

        /// <summary>
        /// The unload whose items and warehouse are checked.
        /// </summary>
        private readonly EditableUnload _editableUnload;
        /// <summary>
        /// Lazy, so the availability query runs only when an item check first reads Value.
        /// </summary>
        private readonly System.Lazy<ProductAvailabilityCollection> _productAvailabilityCollection;

        #endregion


        #region Constructors and Destructors

        internal ValidationRepository(EditableUnload editableUnload)
        {
            _editableUnload = editableUnload;
            // The factory reads _editableUnload.Warehouse when Value is first read, not when the
            // repository is built.
            _productAvailabilityCollection = new System.Lazy<ProductAvailabilityCollection>(
                () =>
                    {
                        var productAvailabilityCollection = new ProductAvailabilityCollection(_editableUnload.Warehouse);
                        var productAvailabilityCollectionFilterBuilder = new ProductAvailabilityCollectionFilterBuilder();
                        // Limits the loaded items to products with PRD_ComboProduct = 0.
                        productAvailabilityCollectionFilterBuilder.FilterNonComboProducts();
                        // Called for its effect on the collection. The returned ids are not kept.
                        productAvailabilityCollection.LoadItems(productAvailabilityCollectionFilterBuilder);
                        return productAvailabilityCollection;
                    });
        }

        #endregion


        #region Methods

        /// <summary>
        /// Returns an empty validation, so Result is true, when every item passes or the unload has
        /// no items. Any stops at the first failing item, and all failures together add exactly one
        /// error.
        /// </summary>
        internal UnloadValidation ValidateUnload()
        {
            var unloadValidation = new UnloadValidation();

            if (_editableUnload.EditableUnloadItems.Any(x => !x.Validate().Result))
            {
                var validationResult = new UnloadValidationResult(
                    ValidationResultType.Error,
                    UnloadValidationFailure.OneOrMoreUnloadItemValidationsFailed);
                unloadValidation.AddFailedValidation(validationResult);
            }

            return unloadValidation;
        }

        /// <summary>
        /// Adds up the quantities of all items that share this item's product, with a null quantity
        /// counted as 0, and compares the sum with the stock. Example: items for one product with
        /// quantities 3, null and 4 give 7; against an available quantity of 5 this is an error.
        /// Each of those items gets the same error, because every one of them sees the same sum.
        /// </summary>
        internal UnloadItemValidation ValidateUnloadItem(EditableUnloadItem editableUnloadItem)
        {
            var unloadItemValidation = new UnloadItemValidation();
            var productAvailability =
                _productAvailabilityCollection.Value.GetProductAvailability(editableUnloadItem.Product.ProductInternalId);
            var sumUnloadQuantity = _editableUnload.EditableUnloadItems
                                                   .Where(
                                                       x =>
                                                       x.Product.ProductInternalId ==
                                                       editableUnloadItem.Product.ProductInternalId)
                                                   .Sum(x => x.Quantity.GetValueOrDefault(0));
            // No availability record for the product counts as the same error as too large a
            // quantity.
            if (productAvailability == null ||
                sumUnloadQuantity > productAvailability.Quantity)
            {
                var validationResult =
                    new UnloadItemValidationResult(
                        ValidationResultType.Error,
                        UnloadItemValidationFailure.QuantityIsGreaterThanAvailableQuantity);
                unloadItemValidation.AddFailedValidation(validationResult);
            }

            return unloadItemValidation;
        }

        #endregion
    }
}
