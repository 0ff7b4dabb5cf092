/*
 * Builds a tax summary from payment items by grouping tax amounts per tax level and rate. Each
 * Calculate overload walks the items once. For each of the three tax levels whose rate is
 * non-null, it adds the item's amount to the line with the same level and rate, or starts a new
 * line. The private getters read a rate or amount from the order or compensation variant of an
 * item, chosen by its Type, and throw InvalidOperationException for any other Type. The two
 * overloads repeat the same logic, one for editable items and one for historical items.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DalleZo.Core.Interfaces.Xml;
using DalleZo.Core.Implementations.Xml;
using Ixritec.BusinessLayer.Customers;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Payments.Configuration;
using Ixritec.ApplicationLayer.Payments.Configuration.ProductFilters;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Payments
{
    internal class TaxSummaryRepository
    {
        /// <summary>
        /// Example: level-1 rates 20, 20 and 10 with VAT 4, 6 and 1 give two level-1 lines, rate 20
        /// with 10 and rate 10 with 1. Empty input returns an empty list.
        /// </summary>
        internal List<TaxSummaryItem> Calculate(IEnumerable<EditablePaymentItem> editablePaymentItems)
        {
            List<TaxSummaryItem> taxSummaryItems = new List<TaxSummaryItem>();
            foreach (EditablePaymentItem editablePayment in editablePaymentItems)
            {
                decimal? vatRate = GetVATRate(editablePayment);
                if (vatRate != null)
                {
                    // Level and rate are matched together, so one rate used at levels 1 and 2
                    // gives two lines. SingleOrDefault would throw on two matches, but a line is
                    // added only when none matches, so at most one ever exists.
                    TaxSummaryItem existingTaxSummaryItem = taxSummaryItems.SingleOrDefault(x => x.Level == 1 && x.PercentageValue == vatRate.Value);
                    if (existingTaxSummaryItem == null)
                    {
                        // A null amount with a non-null rate adds 0, so the line still appears
                        // with amount 0.
                        taxSummaryItems.Add(new TaxSummaryItem(1, ReadOnlyOrderItem.VATLabel, vatRate.Value, GetVAT(editablePayment) ?? 0M));
                    }
                    else
                    {
                        // Changes the found line in place through the internal Value setter; no
                        // new item is created.
                        existingTaxSummaryItem.Value += GetVAT(editablePayment) ?? 0M;
                    }
                }

                // Each level is independent: an item with a null VAT rate can still add to a VAT2
                // or VAT3 line.
                decimal? vat2Rate = GetVAT2Rate(editablePayment);
                if (vat2Rate != null)
                {
                    TaxSummaryItem existingTaxSummaryItem = taxSummaryItems.SingleOrDefault(x => x.Level == 2 && x.PercentageValue == vat2Rate.Value);
                    if (existingTaxSummaryItem == null)
                    {
                        taxSummaryItems.Add(new TaxSummaryItem(2, ReadOnlyOrderItem.VAT2Label, vat2Rate.Value, GetVAT2(editablePayment) ?? 0M));
                    }
                    else
                    {
                        existingTaxSummaryItem.Value += GetVAT2(editablePayment) ?? 0M;
                    }
                }

                // Level 3 is handled like levels 1 and 2, with its own label and matching on Level
                // 3.
                decimal? vat3Rate = GetVAT3Rate(editablePayment);
                if (vat3Rate != null)
                {
                    TaxSummaryItem existingTaxSummaryItem = taxSummaryItems.SingleOrDefault(x => x.Level == 3 && x.PercentageValue == vat3Rate.Value);
                    if (existingTaxSummaryItem == null)
                    {
                        taxSummaryItems.Add(new TaxSummaryItem(3, ReadOnlyOrderItem.VAT3Label, vat3Rate.Value, GetVAT3(editablePayment) ?? 0M));
                    }
                    else
                    {
                        existingTaxSummaryItem.Value += GetVAT3(editablePayment) ?? 0M;
                    }
                }
           }

            // Lines are sorted by label. OrderBy is stable, so lines with the same label but
            // different rates keep the order in which they were first met.
            return taxSummaryItems.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Same grouping as the editable overload, applied to historical payment items. The two
        /// overloads must change together for editable and historical summaries to agree.
        /// </summary>
        internal List<TaxSummaryItem> Calculate(IEnumerable<BusinessLayer.Payments.HistoricalPaymentItem> historicalPaymentItemCollection)
        {
            List<TaxSummaryItem> taxSummaryItems = new List<TaxSummaryItem>();
            foreach (BusinessLayer.Payments.HistoricalPaymentItem historicalPayment in historicalPaymentItemCollection)
            {
                decimal? vatRate = GetVATRate(historicalPayment);
                if (vatRate != null)
                {
                    // Lines are matched on level and rate, exactly as in the editable overload.
                    TaxSummaryItem existingTaxSummaryItem = taxSummaryItems.SingleOrDefault(x => x.Level == 1 && x.PercentageValue == vatRate.Value);
                    if (existingTaxSummaryItem == null)
                    {
                        taxSummaryItems.Add(new TaxSummaryItem(1, ReadOnlyOrderItem.VATLabel, vatRate.Value, GetVAT(historicalPayment) ?? 0M));
                    }
                    else
                    {
                        existingTaxSummaryItem.Value += GetVAT(historicalPayment) ?? 0M;
                    }
                }

                decimal? vat2Rate = GetVAT2Rate(historicalPayment);
                if (vat2Rate != null)
                {
                    TaxSummaryItem existingTaxSummaryItem = taxSummaryItems.SingleOrDefault(x => x.Level == 2 && x.PercentageValue == vat2Rate.Value);
                    if (existingTaxSummaryItem == null)
                    {
                        taxSummaryItems.Add(new TaxSummaryItem(2, ReadOnlyOrderItem.VAT2Label, vat2Rate.Value, GetVAT2(historicalPayment) ?? 0M));
                    }
                    else
                    {
                        existingTaxSummaryItem.Value += GetVAT2(historicalPayment) ?? 0M;
                    }
                }

                decimal? vat3Rate = GetVAT3Rate(historicalPayment);
                if (vat3Rate != null)
                {
                    TaxSummaryItem existingTaxSummaryItem = taxSummaryItems.SingleOrDefault(x => x.Level == 3 && x.PercentageValue == vat3Rate.Value);
                    if (existingTaxSummaryItem == null)
                    {
                        taxSummaryItems.Add(new TaxSummaryItem(3, ReadOnlyOrderItem.VAT3Label, vat3Rate.Value, GetVAT3(historicalPayment) ?? 0M));
                    }
                    else
                    {
                        existingTaxSummaryItem.Value += GetVAT3(historicalPayment) ?? 0M;
                    }
                }
            }

            // Sorted by label, as in the editable overload.
            return taxSummaryItems.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// The variant is chosen by the Type property, not by a runtime type check. An item whose
        /// Type says Order but which is not an EditablePaymentOrderItem throws
        /// InvalidCastException.
        /// </summary>
        private decimal? GetVAT(EditablePaymentItem editablePayment)
        {
            decimal? result;
            if (editablePayment.Type == BusinessLayer.Payments.PaymentItemType.Order)
            {
                result = ((EditablePaymentOrderItem)editablePayment).VAT;
            }
            else if (editablePayment.Type == BusinessLayer.Payments.PaymentItemType.Compensation)
            {
                result = ((EditablePaymentCompensatedItem)editablePayment).VAT;
            }
            else
            {
                // Any Type other than Order or Compensation stops the whole Calculate call, not
                // just this item.
                throw new InvalidOperationException("Invalid EditablePaymentItem");
            }
            return result;
        }

        /// <summary>
        /// A null rate here makes Calculate skip level 1 for this item entirely.
        /// </summary>
        private decimal? GetVATRate(EditablePaymentItem editablePayment)
        {
            decimal? result;
            if (editablePayment.Type == BusinessLayer.Payments.PaymentItemType.Order)
            {
                result = ((EditablePaymentOrderItem)editablePayment).VATRate;
            }
            else if (editablePayment.Type == BusinessLayer.Payments.PaymentItemType.Compensation)
            {
                result = ((EditablePaymentCompensatedItem)editablePayment).VATRate;
            }
            else
            {
                throw new InvalidOperationException("Invalid EditablePaymentItem");
            }
            return result;
        }

        /// <summary>
        /// Read only when GetVAT2Rate returned a non-null rate; a null result counts as 0.
        /// </summary>
        private decimal? GetVAT2(EditablePaymentItem editablePayment)
        {
            decimal? result;
            if (editablePayment.Type == BusinessLayer.Payments.PaymentItemType.Order)
            {
                result = ((EditablePaymentOrderItem)editablePayment).VAT2;
            }
            else if (editablePayment.Type == BusinessLayer.Payments.PaymentItemType.Compensation)
            {
                result = ((EditablePaymentCompensatedItem)editablePayment).VAT2;
            }
            else
            {
                throw new InvalidOperationException("Invalid EditablePaymentItem");
            }
            return result;
        }

        /// <summary>
        /// Same Type dispatch as GetVATRate; a null result skips level 2 for this item.
        /// </summary>
        private decimal? GetVAT2Rate(EditablePaymentItem editablePayment)
        {
            decimal? result;
            if (editablePayment.Type == BusinessLayer.Payments.PaymentItemType.Order)
            {
                result = ((EditablePaymentOrderItem)editablePayment).VAT2Rate;
            }
            else if (editablePayment.Type == BusinessLayer.Payments.PaymentItemType.Compensation)
            {
                result = ((EditablePaymentCompensatedItem)editablePayment).VAT2Rate;
            }
            else
            {
                throw new InvalidOperationException("Invalid EditablePaymentItem");
            }
            return result;
        }

        /// <summary>
        /// Read only when GetVAT3Rate returned a non-null rate; a null result counts as 0.
        /// </summary>
        private decimal? GetVAT3(EditablePaymentItem editablePayment)
        {
            decimal? result;
            if (editablePayment.Type == BusinessLayer.Payments.PaymentItemType.Order)
            {
                result = ((EditablePaymentOrderItem)editablePayment).VAT3;
            }
            else if (editablePayment.Type == BusinessLayer.Payments.PaymentItemType.Compensation)
            {
                result = ((EditablePaymentCompensatedItem)editablePayment).VAT3;
            }
            else
            {
                throw new InvalidOperationException("Invalid EditablePaymentItem");
            }
            return result;
        }

        /// <summary>
        /// Same Type dispatch as the other rate getters; a null result skips level 3 for this item.
        /// </summary>
        private decimal? GetVAT3Rate(EditablePaymentItem editablePayment)
        {
            decimal? result;
            if (editablePayment.Type == BusinessLayer.Payments.PaymentItemType.Order)
            {
                result = ((EditablePaymentOrderItem)editablePayment).VAT3Rate;
            }
            else if (editablePayment.Type == BusinessLayer.Payments.PaymentItemType.Compensation)
            {
                result = ((EditablePaymentCompensatedItem)editablePayment).VAT3Rate;
            }
            else
            {
                throw new InvalidOperationException("Invalid EditablePaymentItem");
            }
            return result;
        }

        /// <summary>
        /// Historical counterpart of GetVAT(EditablePaymentItem). The Order variant is cast to the
        /// business-layer HistoricalPaymentOrderItem.
        /// </summary>
        private decimal? GetVAT(BusinessLayer.Payments.HistoricalPaymentItem historicalPayment)
        {
            decimal? result;
            if (historicalPayment.Type == BusinessLayer.Payments.PaymentItemType.Order)
            {
                result = ((BusinessLayer.Payments.HistoricalPaymentOrderItem)historicalPayment).VAT;
            }
            else if (historicalPayment.Type == BusinessLayer.Payments.PaymentItemType.Compensation)
            {
                result = ((HistoricalPaymentCompensatedItem)historicalPayment).VAT;
            }
            else
            {
                // As in the editable getters, an unknown Type aborts the historical Calculate
                // call.
                throw new InvalidOperationException("Invalid HistoricalPaymentItem");
            }
            return result;
        }

        /// <summary>
        /// A null rate makes the historical Calculate skip level 1 for this item.
        /// </summary>
        private decimal? GetVATRate(BusinessLayer.Payments.HistoricalPaymentItem historicalPayment)
        {
            decimal? result;
            if (historicalPayment.Type == BusinessLayer.Payments.PaymentItemType.Order)
            {
                result = ((BusinessLayer.Payments.HistoricalPaymentOrderItem)historicalPayment).VATRate;
            }
            else if (historicalPayment.Type == BusinessLayer.Payments.PaymentItemType.Compensation)
            {
                result = ((HistoricalPaymentCompensatedItem)historicalPayment).VATRate;
            }
            else
            {
                throw new InvalidOperationException("Invalid HistoricalPaymentItem");
            }
            return result;
        }

        private decimal? GetVAT2(BusinessLayer.Payments.HistoricalPaymentItem historicalPayment)
        {
            decimal? result;
            if (historicalPayment.Type == BusinessLayer.Payments.PaymentItemType.Order)
            {
                result = ((BusinessLayer.Payments.HistoricalPaymentOrderItem)historicalPayment).VAT2;
            }
            else if (historicalPayment.Type == BusinessLayer.Payments.PaymentItemType.Compensation)
            {
                result = ((HistoricalPaymentCompensatedItem)historicalPayment).VAT2;
            }
            else
            {
                throw new InvalidOperationException("Invalid HistoricalPaymentItem");
            }
            return result;
        }

        /// <summary>
        /// Same dispatch for the level-2 rate; a null result skips level 2.
        /// </summary>
        private decimal? GetVAT2Rate(BusinessLayer.Payments.HistoricalPaymentItem historicalPayment)
        {
            decimal? result;
            if (historicalPayment.Type == BusinessLayer.Payments.PaymentItemType.Order)
            {
                result = ((BusinessLayer.Payments.HistoricalPaymentOrderItem)historicalPayment).VAT2Rate;
            }
            else if (historicalPayment.Type == BusinessLayer.Payments.PaymentItemType.Compensation)
            {
                result = ((HistoricalPaymentCompensatedItem)historicalPayment).VAT2Rate;
            }
            else
            {
                throw new InvalidOperationException("Invalid HistoricalPaymentItem");
            }
            return result;
        }

        private decimal? GetVAT3(BusinessLayer.Payments.HistoricalPaymentItem historicalPayment)
        {
            decimal? result;
            if (historicalPayment.Type == BusinessLayer.Payments.PaymentItemType.Order)
            {
                result = ((BusinessLayer.Payments.HistoricalPaymentOrderItem)historicalPayment).VAT3;
            }
            else if (historicalPayment.Type == BusinessLayer.Payments.PaymentItemType.Compensation)
            {
                result = ((HistoricalPaymentCompensatedItem)historicalPayment).VAT3;
            }
            else
            {
                throw new InvalidOperationException("Invalid HistoricalPaymentItem");
            }
            return result;
        }

        /// <summary>
        /// Same dispatch for the level-3 rate; a null result skips level 3.
        /// </summary>
        private decimal? GetVAT3Rate(BusinessLayer.Payments.HistoricalPaymentItem historicalPayment)
        {
            decimal? result;
            if (historicalPayment.Type == BusinessLayer.Payments.PaymentItemType.Order)
            {
                result = ((BusinessLayer.Payments.HistoricalPaymentOrderItem)historicalPayment).VAT3Rate;
            }
            else if (historicalPayment.Type == BusinessLayer.Payments.PaymentItemType.Compensation)
            {
                result = ((HistoricalPaymentCompensatedItem)historicalPayment).VAT3Rate;
            }
            else
            {
                throw new InvalidOperationException("Invalid HistoricalPaymentItem");
            }
            return result;
        }
    }
}
