/*
 * Builds the percentage manual discount field for an order product item, and only through
 * GetFieldAsync. Both synchronous GetField overloads throw NotSupportedException. The discount
 * fetched from the item decides the field's shape. A discount with a set of allowed values becomes
 * a one-from-many choice, and any other discount becomes a decimal field. Standard items get
 * editable fields, which receive the item's GetIsDiscountAppliedAsync and the discount's own
 * setter as delegates. Other item types get plain display fields. The result is null when the item
 * has no percentage manual discount or when its allowed-value list is empty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// Represents percentage manual discount order item field type.
    /// </summary>
    internal class PercentageManualDiscountOrderItemFieldType : ConfigurationOrderItemFieldType
    {
        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="PercentageManualDiscountOrderItemFieldType" /> class.
        /// </summary>
        public PercentageManualDiscountOrderItemFieldType()
            : base("PercentageDiscount")
        {
        }

        #endregion // ctor

        #region Overrides of ConfigurationOrderItemFieldType

        /// <summary>
        /// Gets the field depending on its type.
        /// </summary>
        /// <param name="fieldIdParameter">The field id parameter.</param>
        /// <param name="orderItem">The order item.</param>
        /// <returns>
        /// The field object.
        /// </returns>
        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            // This field type is built only from OrderProductItemBase through GetFieldAsync, so
            // the read-only item overload refuses.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the field.
        /// </summary>
        /// <param name="fieldIdParameter">The field identifier parameter.</param>
        /// <param name="orderItem">The order item.</param>
        /// <param name="readOnly">if set to <c>true</c> [read only].</param>
        /// <returns>The field object.</returns>
        public override FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly)
        {
            // The editable item overload refuses for the same reason, whatever readOnly is.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the field depending on its type.
        /// </summary>
        /// <param name="orderItem">The order item.</param>
        /// <returns>The field object.</returns>
        public override async Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            FieldBase field = null;
            // A null discount leaves field null, and the method returns null with no field shown.
            ApplicableManualDiscount manualDiscount = await orderItem.GetPercentageManualDiscountAsync();

            if (manualDiscount != null)
            {
                // The flag picks which concrete subtype the discount is cast to. If the flag and
                // the runtime type disagree, the cast throws InvalidCastException.
                if (manualDiscount.HasSetOfAllowedValues)
                {
                    ApplicableManualPercentageDiscountWithRestrictedValue manualDiscountWithRestrictedValue = (ApplicableManualPercentageDiscountWithRestrictedValue)manualDiscount;
                    // The allowed values are fetched here only to check that the list is not
                    // empty. The editable field gets GetAllowedValuesAsync as a delegate and can
                    // load them again itself.
                    CollectionPresenter<ApplicableManualDiscountValueOption> options = await manualDiscountWithRestrictedValue.GetAllowedValuesAsync();
                    // An empty allowed-value list produces no field at all, even for a standard
                    // item.
                    if (options.Count > 0)
                    {
                        // The currently selected value becomes the field's initial choice.
                        ApplicableManualDiscountValueOption option = await manualDiscountWithRestrictedValue.GetPercentageDiscountAsync();
                        if (orderItem.ItemType == OrderProductItemType.Standard)
                        {
                            // The discount's internal id, the applied-check from the item, the
                            // setter and the allowed-value loader are all passed as references.
                            // Later reads and writes therefore go back to this discount object.
                            field = new EditableDiscountOneFromManyField(
                                option,
                                OneFromManyFieldName.PercentageDiscount,
                                manualDiscountWithRestrictedValue.ManualDiscountInternalId,
                                orderItem.GetIsDiscountAppliedAsync,
                                null,
                                null,
                                manualDiscountWithRestrictedValue.SetPercentageDiscountAsync,
                                manualDiscountWithRestrictedValue.GetAllowedValuesAsync);   
                        }
                        else
                        {
                            // Non-standard rows only show the selected option and cannot change
                            // it.
                            field = new OneFromManyField<ApplicableManualDiscountValueOption>(option, OneFromManyFieldName.PercentageDiscount);   
                        }
                    }
                }
                else
                {
                    // Without a restricted set, the discount is free-valued and is edited as a
                    // decimal.
                    ApplicableManualPercentageDiscount manualDiscountWithoutRestrictedValues = (ApplicableManualPercentageDiscount)manualDiscount;
                    if (orderItem.ItemType == OrderProductItemType.Standard)
                    {
                        // This stays null when the discount has no MinMaxRange, so the field is
                        // then built with no range presenter.
                        CollectionPresenter<Range<decimal>> minMaxPresenter = null;
                        if (manualDiscountWithoutRestrictedValues.MinMaxRange != null)
                        {
                            // These wide defaults stand in for a missing bound. For example,
                            // Minimum 0 and Maximum null give the range 0 to 99999, and both null
                            // give -99999 to 99999.
                            const decimal minimumRangeValue = -99999M;
                            const decimal maximumRangeValue = 99999M;
                            decimal min = manualDiscountWithoutRestrictedValues.MinMaxRange.Minimum ??
                                          minimumRangeValue;
                            decimal max = manualDiscountWithoutRestrictedValues.MinMaxRange.Maximum ??
                                          maximumRangeValue;

                            // The business-layer range is wrapped in the application-layer Range
                            // and placed in a one-element list, because the field expects a
                            // collection presenter.
                            List<Range<decimal>> ranges = new List<Range<decimal>>()
                                                              {
                                                                  new Range<decimal>(new Ixritec.BusinessLayer.Infrastructure.Range<decimal>(min, max))
                                                              };
                            
                            minMaxPresenter = new CollectionPresenter<Range<decimal>>(ranges);
                        }

                        // The field allows up to 10 digits with 4 decimal places. The lambda
                        // forwards each entered value to the discount's
                        // SetPercentageDiscountAsync.
                        field = new EditableDiscountDecimalField(
                            manualDiscountWithoutRestrictedValues.PercentageDiscount,
                            DecimalFieldName.PercentageDiscount,
                            manualDiscountWithoutRestrictedValues.ManualDiscountInternalId,
                            orderItem.GetIsDiscountAppliedAsync,
                            null,
                            null,
                            val => manualDiscountWithoutRestrictedValues.SetPercentageDiscountAsync(val),
                            numberOfDigits: 10,
                            numberOfDecimalPlaces: 4,
                            ranges: minMaxPresenter);
                    }
                    else
                    {
                        //non standart rows
                        field = new DecimalField(manualDiscountWithoutRestrictedValues.PercentageDiscount, DecimalFieldName.PercentageDiscount);                   
                    }
                }
            }

            // The result is null in every case where no field was built: no discount, or an empty
            // allowed-value list.
            return field;
        }

        #endregion // Overrides of ConfigurationOrderItemFieldType
    }
}
