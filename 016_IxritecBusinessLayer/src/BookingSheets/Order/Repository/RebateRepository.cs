/*
 * Computes a product group's rebate from its rebate definitions. Each definition whose minimum
 * quantity is reached by checkSumQty replaces the rebate, so the last matching definition in
 * collection order decides the result.
 */
using System;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;
using DbC = Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Order.Repository
{
    internal class RebateRepository
    {
        internal decimal GetRebate(BookingSheetProductGroup bookingSheetProductGroup, decimal? checkSumQty, decimal sumQty)
        {
            var rebate = Decimal.Zero;

            // Both quantities are rounded to 20 decimals before they are compared and multiplied.
            checkSumQty = checkSumQty == null ? (decimal?)null : Math.Round(checkSumQty.Value, 20);
            sumQty = Math.Round(sumQty, 20);

            var rebateCap = bookingSheetProductGroup.RebateCap == null ? (decimal?)null : Convert.ToDecimal(bookingSheetProductGroup.RebateCap.Value);

            var definitionCollection = (EditableRebateDefinitionCollection)bookingSheetProductGroup.RebateDefinitions;
            if (!definitionCollection.IsLoaded)
            {
                definitionCollection.LoadItems();
            }

            foreach (var rebateDefinition in definitionCollection.AllEditableRebateDefinitions)
            {
                // A null checkSumQty makes this comparison false, so no definition applies and the
                // rebate stays zero.
                if (rebateDefinition.MinQty <= checkSumQty)
                {
                    switch (bookingSheetProductGroup.RebateType)
                    {
                        // Variable rates scale with sumQty, limited to RebateCap when one is set.
                        // With a cap of 100, a sumQty of 150 and a rate of 0.5, the rebate is 50.
                        case RebateType.VariableRate:

                            var qty = rebateCap.HasValue && sumQty > rebateCap.Value ? rebateCap.Value : sumQty;
                            rebate = rebateDefinition.Value * qty;

                            break;

                        // A fixed rate is the definition's value whatever the quantity; other
                        // rebate types leave the rebate unchanged.
                        case RebateType.FixedRate:
                            rebate = rebateDefinition.Value;
                            break;
                    }
                }
            }

            return rebate;
        }
    }
}
