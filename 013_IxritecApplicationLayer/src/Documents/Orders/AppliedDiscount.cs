/*
 * Base for read-only views of discounts already applied to an order item, forwarding shared
 * properties to the business-layer applied discount. The async getters run inside
 * CustomTaskScheduler.Schedule and wrap business objects in application-layer types, while
 * subclasses add the amount for each discount kind.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public abstract class AppliedDiscount
    {
        private readonly BusinessLayer.Documents.Orders.AppliedDiscount _appliedDiscount;

        internal AppliedDiscount(BusinessLayer.Documents.Orders.AppliedDiscount appliedDiscount)
        {
            _appliedDiscount = appliedDiscount;
        }

        public int AppliedDiscountInternalId => _appliedDiscount.AppliedDiscountInternalId;

        public string Description => _appliedDiscount.Description;

        public bool IsManual => _appliedDiscount.IsManual;

        public bool IsAppliedToComboMember => _appliedDiscount.IsAppliedToComboMember;

        /// <summary>
        /// Numeric cast, so the application-layer enum must keep the same underlying values as the
        /// business-layer type.
        /// </summary>
        public DiscountType Type => (DiscountType)_appliedDiscount.Type;

        public bool IsSurcharge => _appliedDiscount.IsSurcharge;

        public async Task<string> GetRelatedComboMemberNameAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Passed through as is; may be null when no product is affected.
                result = _appliedDiscount.AffectedProductName;
            });

            return result;
        }

        public async Task<Product> GetRelatedComboMemberAsync()
        {
            Product result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Returns null when the discount affects no specific product.
                if (_appliedDiscount.AffectedProduct != null)
                {
                    result = new Product(_appliedDiscount.AffectedProduct);
                }
            });

            return result;
        }

        public async Task<IEnumerable<BudgetData>> GetBudgetsAsync()
        {
            // Starts empty, so callers receive an empty sequence rather than null when the
            // business layer returns no budgets.
            List<BudgetData> result = new List<BudgetData>();

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_appliedDiscount.GetBudgetWithoutTerritoryUserAllowanceAndAmountFilter() != null)
                {
                    foreach (var item in _appliedDiscount.GetBudgetWithoutTerritoryUserAllowanceAndAmountFilter())
                    {
                        // Each business-layer budget is converted through BudgetData.Create.
                        result.Add(BudgetData.Create(item));
                    }
                }
            });

            return result;
        }
    }
}
