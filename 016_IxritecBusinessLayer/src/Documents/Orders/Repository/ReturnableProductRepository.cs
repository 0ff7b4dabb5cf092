/*
 * Adds or updates order rows for the returnable products linked to an ordered product in a draft
 * order. For an edited item, each linked returnable gets a quantity computed by SQL over the
 * draft's temporary order items and rounded up to whole units. That quantity is written, in the
 * returnable's atomic packaging, either into an existing row of the configured item type or into a
 * new row. The configured item type is read once per repository and cached, and a null setting
 * turns the feature off. Updates go through the draft's pricing, validation and item events.
 */
using System;
using System.Linq;

using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    internal class ReturnableProductRepository
    {
        /// <summary>
        /// Like the query built from the two private parts below, but it also returns the
        /// returnable's own ordered quantity in eaches and the name of its single-unit packaging
        /// (quantity 1, lowest id).
        /// </summary>
        internal const string ValidationReturnableQuantityStatement =
            @"
           select sum(1.0000 * TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM / ProductReturnable.PR_ProductQty) as ReturnableQuantity,
                TemporaryOrderItemReturnableProduct.Quantity * TemporaryOrderItemReturnableProduct.EachesPerUoM as AtomicQty,
                (select AtomicProdPackU.PPU_Name
                   from ProdPackU as AtomicProdPackU
                  where AtomicProdPackU.PRD_ID = TemporaryOrderItemReturnableProduct.ProductInternalId
                    and AtomicProdPackU.PPU_Qty = 1
                  order by AtomicProdPackU.PPU_ID asc limit 1) as AtomicPackagingUnit
           from Product as ReturnableProduct 
                join ProductReturnable
                  on ProductReturnable.PR_ReturnableID = ReturnableProduct.PRD_ID
                join TemporaryOrderItem
                  on TemporaryOrderItem.OrderInternalId = @orderId
                 and TemporaryOrderItem.ProductInternalId = ProductReturnable.PR_ProductID
                left outer join TemporaryOrderItem as TemporaryOrderItemReturnableProduct 
                  on TemporaryOrderItemReturnableProduct.OrderInternalId = TemporaryOrderItem.OrderInternalId
                 and TemporaryOrderItemReturnableProduct.ProductInternalId = ReturnableProduct.PRD_ID
          where ReturnableProduct.PRD_ID = @productReturnableID";
        
        /// <summary>
        /// Multiplying by 1.0000 makes the division decimal rather than integer. Each linked item
        /// adds its eaches divided by the product count per returnable; for example, quantity 3 at
        /// 6 eaches per unit with PR_ProductQty 24 gives 18 / 24 = 0.75.
        /// </summary>
        private const string ReturnableQuantityResultStatement = 
            @"
           select sum(1.0000 * TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM / ProductReturnable.PR_ProductQty) as ReturnableQuantity";

        /// <summary>
        /// Joins the returnable to every draft item whose product it is linked to. The left join
        /// uses distinct order and product pairs, so several draft rows for the returnable itself
        /// do not repeat the linked rows and inflate the sum. None of its columns are selected.
        /// </summary>
        private const string DataSourceReturnableQuantityStatement =
            @"
           from Product as ReturnableProduct 
                join ProductReturnable
                  on ProductReturnable.PR_ReturnableID = ReturnableProduct.PRD_ID
                join TemporaryOrderItem
                  on TemporaryOrderItem.OrderInternalId = @orderId
                 and TemporaryOrderItem.ProductInternalId = ProductReturnable.PR_ProductID
                left outer join (select distinct OrderInternalId, ProductInternalId from TemporaryOrderItem) as TemporaryOrderItemReturnableProduct 
                  on TemporaryOrderItemReturnableProduct.OrderInternalId = TemporaryOrderItem.OrderInternalId
                 and TemporaryOrderItemReturnableProduct.ProductInternalId = ReturnableProduct.PRD_ID
          where ReturnableProduct.PRD_ID = @productReturnableID";

        private readonly OrderDraft _orderDraft;
        /// <summary>
        /// Bound to the same draft in the constructor. It is reloaded with a new filter for each
        /// returnable, so its contents reflect only the last load.
        /// </summary>
        private readonly EditableOrderItemCollection _editableOrderItemCollection;

        /// <summary>
        /// Null until first checked. Afterwards it caches whether a configured item type exists, so
        /// the configuration is read once per repository.
        /// </summary>
        private bool? _allowAutomaticallyAddReturnables = null;
        private int? _orderItemTypeInternalId = null;

        internal ReturnableProductRepository(OrderDraft orderDraft)
        {
            this._orderDraft = orderDraft;
            this._editableOrderItemCollection = new EditableOrderItemCollection(this._orderDraft);
        }

        internal void AutomaticallyAddReturnables(EditableOrderItem editableOrderItem)
        {
            // The conditions short-circuit, so the configuration is read only when the product has
            // returnables and the screen is in classic mode.
            if (editableOrderItem.Product.ReturnableItems.Any() &&
                Configuration.OrderScreenMode == OrderScreenMode.Classic &&
                this.SetOrderItemTypeInternalId())
            {
                foreach (var returnable in editableOrderItem.Product.ReturnableItems)
                {
                    var returnableProduct = new Product(returnable.Key);
                    var availableOrderItemTypes = this._editableOrderItemCollection.GetAvailableOrderItemTypesForProduct(returnableProduct);
                    availableOrderItemTypes.LoadItems();
                    // _orderItemTypeInternalId has a value here because SetOrderItemTypeInternalId
                    // returned true. A returnable that does not offer the configured type, or that
                    // has no atomic packaging, is skipped.
                    var orderItemType = availableOrderItemTypes.FirstOrDefault(x => x.CodelistItemInternalId == this._orderItemTypeInternalId.GetValueOrDefault());
                    var atomicPackaging = returnableProduct.GetAtomicPackaging();

                    if ((orderItemType != null) && (atomicPackaging != null))
                    {
                        var returnableQuantity = this.GetReturnableQuantity(returnableProduct);
                        var editableOrderItemCollectionFilter = new OrderItemCollectionFilterBuilder();
                        editableOrderItemCollectionFilter.FilterOrderItemsWhereProductIs(returnableProduct);
                        editableOrderItemCollectionFilter.FilterOnlyOrderItemWithItemType(orderItemType);
                        this._editableOrderItemCollection.LoadItems(editableOrderItemCollectionFilter);

                        var orderItem = this._editableOrderItemCollection.FirstOrDefault();

                        // An existing row of this product and type is overwritten rather than
                        // added to, since the computed quantity already covers all linked items.
                        // Pricing is recalculated before validation is reset and the change event
                        // is raised.
                        if (orderItem != null)
                        {
                            orderItem.SetQuantity(returnableQuantity);
                            orderItem.SetProductPackage(atomicPackaging);
                            orderItem.SetChangeReasonType();
                            _orderDraft.CommonPricingRepository.RecalculateOrderItems(new[] { orderItem }, false);                            
                            _orderDraft.ValidationManager.ResetOrderItemValidation(orderItem.OrderItemInternalId);
                            _orderDraft.OnItemChanged(orderItem);
                        }
                        else
                        {
                            var orderItemCreationData = new EditableOrderItemCreatingData(returnableProduct, orderItemType, atomicPackaging, returnableQuantity);

                            // A new row is added only if the collection reports the product as
                            // available, and only then is the added event raised.
                            if (this._editableOrderItemCollection.IsAvailableProduct(new[] { orderItemCreationData }))
                            {
                                orderItem = this._editableOrderItemCollection.AddNewOrderRows(new[] { orderItemCreationData }).First();                                
                                _orderDraft.OnItemAdded(orderItem);
                            }
                        }
                    }
                }
            }
        }

        private int GetReturnableQuantity(Product returnableProduct)
        {
            // Math.Ceiling rounds any fraction up to a whole returnable, so 0.75 becomes 1 and 2.1
            // becomes 3, before the cast to int.
            return (int)Math.Ceiling(DatabaseContext.Current.Database.ExecuteScalar<decimal>
                (
                    string.Concat(ReturnableQuantityResultStatement, DataSourceReturnableQuantityStatement),                    
                    true,
                    new DbStringParameter("orderId", this._orderDraft.TemporaryOrderInternalId, true),
                    new DbIntParameter("productReturnableID", returnableProduct.ProductInternalId)
                ));
        }

        /// <summary>
        /// Returns the cached flag. On the first call it asks the draft's order configuration for
        /// the item type to use, and a null id stores false, which disables the feature for this
        /// repository.
        /// </summary>
        private bool SetOrderItemTypeInternalId()
        {
            if (!this._allowAutomaticallyAddReturnables.HasValue)
            {
                this._orderItemTypeInternalId = this._orderDraft.OrderConfigurationRepository.Value.GetOrderItemTypeInternalIdForAutomaticallyAddReturnables();
                this._allowAutomaticallyAddReturnables = this._orderItemTypeInternalId.HasValue;
            }

            return _allowAutomaticallyAddReturnables.Value;
        }
    }
}
