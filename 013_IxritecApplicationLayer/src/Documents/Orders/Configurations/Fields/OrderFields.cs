/*
 * Builds the UI field objects for three kinds of order configuration entry: a special-price
 * discount on a product item, the bill-to customer of an order, and the Codelist1 value on an
 * order or an order item. Each class passes its configuration name to its base class and overrides
 * the getters it supports. Order fields come from read-only or editable getters, item fields from
 * sync overloads, and the special price from an async getter. Editable fields receive lambdas that
 * write the chosen value back to the order draft, item or discount, plus callbacks that fetch
 * possible values when asked. A null result means that no field is produced.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Configurations;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Orders = Ixritec.ApplicationLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// Special-price discount field for product items; only the async getter works, and both sync
    /// overloads throw NotSupportedException.
    /// </summary>
    class AbsolutePriceOrderItemFieldType : ConfigurationOrderItemFieldType
    {
        public AbsolutePriceOrderItemFieldType()
            : base("AbsolutePrice")
        { }

        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            throw new System.NotSupportedException();
        }

        public override FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The field kind follows the discount: a restricted value set gives a one-from-many field,
        /// otherwise a decimal field. Standard items get editable variants that write back through
        /// the discount, and other item types get display-only variants. Returns null when no
        /// special-price discount applies or the allowed set is empty.
        /// </summary>
        public override async Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            FieldBase result = null;
            Orders.ApplicableManualDiscount applicableDiscount = await orderItem.GetSpecialPriceManualDiscountAsync();
            if (applicableDiscount != null)
            {
                if (applicableDiscount.HasSetOfAllowedValues)
                {
                    // The cast relies on HasSetOfAllowedValues being true only for the
                    // restricted-value subtype; any other type would throw InvalidCastException
                    // here.
                    Orders.ApplicableManualSpecialPriceWithRestrictedValue discount = (Orders.ApplicableManualSpecialPriceWithRestrictedValue)applicableDiscount;
                    // An empty allowed list skips both branches, so the method returns null and no
                    // field appears.
                    if ((await discount.GetAllowedValuesAsync()).Count > 0)
                    {
                        if (orderItem.ItemType == OrderProductItemType.Standard)
                        {
                            Orders.ApplicableManualDiscountValueOption discountValue = await discount.GetSpecialPriceAsync();
                            // The editable field saves through discount.SetSpecialPriceAsync and
                            // fetches its options through discount.GetAllowedValuesAsync each time
                            // they are requested.
                            result = new EditableDiscountOneFromManyField(discountValue, OneFromManyFieldName.SpecialPriceDiscount, applicableDiscount.ManualDiscountInternalId, orderItem.GetIsDiscountAppliedAsync, null, null, discount.SetSpecialPriceAsync, discount.GetAllowedValuesAsync);
                        }
                        else
                        {
                            Orders.ApplicableManualDiscountValueOption discountValue = await discount.GetSpecialPriceAsync();
                            result = new OneFromManyField<Orders.ApplicableManualDiscountValueOption>(discountValue, OneFromManyFieldName.SpecialPriceDiscount);
                        }
                    }

                    return result;
                }
                else
                {
                    // Without a value set, the special price is a free decimal, possibly limited
                    // by a min/max range.
                    Orders.ApplicableManualSpecialPrice discount = (Orders.ApplicableManualSpecialPrice)applicableDiscount;
                    if (orderItem.ItemType == OrderProductItemType.Standard)
                    {
                        CollectionPresenter<Ixritec.ApplicationLayer.Infrastructure.Range<decimal>> allowedValues = null;
                        // A missing bound is replaced by a wide default. For example, Minimum null
                        // and Maximum 500 give the range -99999..500. With no MinMaxRange at all,
                        // allowedValues stays null.
                        if (discount.MinMaxRange != null)
                        {
                            decimal minValue = discount.MinMaxRange.Minimum ?? -99999M;
                            decimal maxValue = discount.MinMaxRange.Maximum ?? 99999M;
                            // The business-layer range is wrapped in the application-layer Range
                            // type, inside a one-element collection.
                            allowedValues = new CollectionPresenter<Ixritec.ApplicationLayer.Infrastructure.Range<decimal>>
                                (new List<Ixritec.ApplicationLayer.Infrastructure.Range<decimal>> { new Ixritec.ApplicationLayer.Infrastructure.Range<decimal>(new Ixritec.BusinessLayer.Infrastructure.Range<decimal>(minValue, maxValue)) });
                        }
                        // The lambda forwards the edited value to discount.SetSpecialPriceAsync.
                        result = new EditableDiscountDecimalField(discount.SpecialPrice, DecimalFieldName.SpecialPriceDiscount, discount.ManualDiscountInternalId, orderItem.GetIsDiscountAppliedAsync, null, null, (val) => discount.SetSpecialPriceAsync(val), 10, 4, true, allowedValues);
                    }
                    else
                    {
                        result = new DecimalField(discount.SpecialPrice, DecimalFieldName.SpecialPriceDiscount);
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Bill-to customer field on the order header, read from the business order and edited through
    /// an EditableOrderDraft.
    /// </summary>
    class BillToOrderFieldType : ConfigurationOrderFieldType
    {
        internal BillToOrderFieldType()
            : base("BillTo")
        { }

        /// <summary>
        /// Returns null when the order has no bill-to customer, so no read-only field is shown.
        /// </summary>
        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            FieldBase result = null;
            ICustomerInfo info = GetCustomerInfo(order.BlOrder);
            if (info != null)
            {
                result = new OneFromManyField<ICustomerInfo>(info, OneFromManyFieldName.BillTo);
            }
            return result;
        }

        /// <summary>
        /// The cast assumes the editable path only receives an EditableOrderDraft. The field may
        /// start with a null value, saves synchronously through SetBillTo, sets asynchronously
        /// through SetBillToAsync and searches partners through GetPossibleValues.
        /// </summary>
        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;
            return new OneFromManySearchEditableField<ICustomerInfo>(GetCustomerInfo(order.BlOrder),
                                                                 OneFromManyFieldName.BillTo,
                                                                 OneFromManySearchFieldName.BillTo,
                                                                 null,
                                                                 (val) => { orderDraft.SetBillTo(val); },
                                                                 orderDraft.SetBillToAsync,
                                                                 (searchText, startIndex, length) => GetPossibleValues(orderDraft, searchText, startIndex, length));
        }

        /// <summary>
        /// GetOrderValue gets one selector per order kind (draft, template, final), each reading
        /// BillTo. The business customer info is then converted to the application-layer interface.
        /// </summary>
        private ICustomerInfo GetCustomerInfo(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            CustomerInfoConverter info = new CustomerInfoConverter(GetOrderValue<BusinessLayer.Customers.ICustomerInfo>(order, draft => draft.BillTo, template => template.BillTo, final => final.BillTo));
            return info.ToAlCustomerInfo();
        }

        /// <summary>
        /// Missing paging arguments mean the whole result. For example, a search that finds 37
        /// partners with startIndex and length both null returns all 37, starting at 0.
        /// </summary>
        private async Task<CollectionPresenter<ICustomerInfo>> GetPossibleValues(EditableOrderDraft orderDraft, string searchText, int? startIndex, int? length)
        {
            CustomerListPresenter collection = await orderDraft.GetAvailableBillToPartnersAsync(searchText);
            return new CollectionPresenter<ICustomerInfo>((await collection.GetCustomersAsync(startIndex ?? 0, length ?? collection.Count)).Select(p => (ICustomerInfo)p).ToList());
        }
    }

    /// <summary>
    /// Codelist1 field on the order header, labelled with the business-layer Codelist1Label.
    /// </summary>
    class Codelist1OrderFieldType : ConfigurationOrderFieldType
    {
        internal Codelist1OrderFieldType()
            : base("Codelist1")
        { }

        /// <summary>
        /// Returns null when the order has no Codelist1 value.
        /// </summary>
        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            FieldBase result = null;
            CodelistItem value = GetCodelistItem(order.BlOrder);
            if (value != null)
            {
                OneFromManyField<CodelistItem> field = new OneFromManyField<CodelistItem>(value, OneFromManyFieldName.Codelist1);
                field.Label = Ixritec.BusinessLayer.Documents.Orders.Order.Codelist1Label;
                result = field;
            }
            return result;
        }

        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            OneFromManyEditableField<CodelistItem> field = null;
            EditableOrderDraft orderDraft = (EditableOrderDraft)order;
            // The possible values are loaded synchronously before Count is checked. With no
            // possible values the method returns null, even if the order already holds a value.
            BusinessLayer.Codelists.CodelistItemCollection blCodelistItemCollection = orderDraft.BlOrderDraft.Codelist1PossibleValues;
            blCodelistItemCollection.LoadItems();
            if (blCodelistItemCollection.Count > 0)
            {
                // Saving writes synchronously through SetCodelist1Value, and setValue uses the
                // async draft setter. The possible values are fetched again asynchronously through
                // the draft, not from the collection loaded above.
                field = new OneFromManyEditableField<CodelistItem>(GetCodelistItem(order.BlOrder),
                                                                   OneFromManyFieldName.Codelist1,
                                                                   save: val => { orderDraft.SetCodelist1Value(val); }, revert: null,
                                                                   setValue: val => { return orderDraft.SetCodelist1ValueAsync(val); },
                                                                   getPossibleValues: () => { return orderDraft.GetCodelist1PossibleValuesAsync(); });
                field.Label = Ixritec.BusinessLayer.Documents.Orders.Order.Codelist1Label;
            }
            return field;
        }

        private CodelistItem GetCodelistItem(Ixritec.BusinessLayer.Documents.Orders.Order order)
        {
            CodelistItem result = null;

            // Each selector reads Codelist1Value from the matching order kind; a null business
            // item gives a null result.
            Ixritec.BusinessLayer.Codelists.CodelistItem codelistItem = GetOrderValue<BusinessLayer.Codelists.CodelistItem>(order, draft => draft.Codelist1Value, template => template.Codelist1Value, final => final.Codelist1Value);

            if (codelistItem != null)
            {
                result = new CodelistItem(codelistItem);
            }

            return result;
        }
    }

    /// <summary>
    /// Codelist1 field on order items; only the sync overloads work, and GetFieldAsync throws
    /// NotSupportedException.
    /// </summary>
    class Codelist1OrderItemFieldType : ConfigurationOrderItemFieldType
    {
        internal Codelist1OrderItemFieldType()
            : base("Codelist1")
        { }

        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            FieldBase result = null;
            CodelistItem value = GetCodelistItem(orderItem.BlIReadOnlyOrderItem.Codelist1Value);
            if (value != null)
            {
                OneFromManyField<CodelistItem> field = new OneFromManyField<CodelistItem>(value, OneFromManyFieldName.Codelist1);
                field.Label = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem.Codelist1Label;
                result = field;
            }
            return result;
        }

        public override FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly)
        {
            FieldBase field = null;
            // In read-only mode this behaves like the ReadOnlyOrderItem overload and returns null
            // when no value is set.
            if (readOnly)
            {
                CodelistItem value = GetCodelistItem(orderItem.BlEditableOrderItem.Codelist1Value);
                if (value != null)
                {
                    field = new OneFromManyField<CodelistItem>(value, OneFromManyFieldName.Codelist1);
                    field.Label = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem.Codelist1Label;
                }
            }
            else
            {
                BusinessLayer.Codelists.CodelistItemCollection blCodelistItemCollection = orderItem.BlEditableOrderItem.Codelist1PossibleValues;
                blCodelistItemCollection.LoadItems();
                if (blCodelistItemCollection.Count > 0)
                {
                    // Unlike the header field, setValue is null here. Saving goes through
                    // SetCodelistItem, which writes straight to the business item.
                    field = new OneFromManyEditableField<CodelistItem>(GetCodelistItem(orderItem.BlEditableOrderItem.Codelist1Value),
                                                                       OneFromManyFieldName.Codelist1,
                                                                       val => { SetCodelistItem(orderItem, val); }, revert: null, setValue: null,
                                                                       getPossibleValues: () => { return orderItem.GetCodelist1PossibleValuesAsync(); });
                    field.Label = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem.Codelist1Label;
                }
            }
            return field;
        }

        public async override Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Wraps a business codelist item; null passes through as null.
        /// </summary>
        private CodelistItem GetCodelistItem(BusinessLayer.Codelists.CodelistItem blCodelistItem)
        {
            CodelistItem result = null;
            if (blCodelistItem != null)
            {
                result = new CodelistItem(blCodelistItem);
            }
            return result;
        }

        private void SetCodelistItem(EditableOrderItem orderItem, CodelistItem codelistItem)
        {
            // Clearing the selection (null) sets the business value to null rather than failing on
            // BlCodelistItem.
            orderItem.BlEditableOrderItem.Codelist1Value = (codelistItem != null) ? codelistItem.BlCodelistItem : null;
        }
    }
}
