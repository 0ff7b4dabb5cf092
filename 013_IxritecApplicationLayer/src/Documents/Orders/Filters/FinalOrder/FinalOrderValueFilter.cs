/*
 * Final-order filter on order value, made of an operator plus an optional amount. Both are held in
 * one value object that is created with the filter and never replaced. The filter counts as active
 * only when an amount is set.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Filters;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters.FinalOrder
{
    public class FinalOrderValueFilter : FinalOrderFilter
    {
        private readonly FilterSettingOperatorRepository _repository;

        internal FinalOrderValueFilter()
        {
            Value = new FinalOrderValueFilterValue();
            _repository = new FilterSettingOperatorRepository();
        }

        public override FinalOrderFilterType Type => FinalOrderFilterType.Value;

        public FinalOrderValueFilterValue Value { get; }

        public override bool IsActive => Value.Value.HasValue;

        internal override bool HasAvailableItems => true;

        public override void ClearValue()
        {
            // Only the amount is cleared; the chosen operator is kept.
            Value.Value = default(decimal?);
        }

        internal override async Task<bool> SetFilter(FinalOrderCollectionFilterBuilder filter)
        {
            var result = false;

            if (filter != null)
            {
                if (IsActive)
                {
                    // Result is set inside the scheduled callback, and the method returns it after
                    // awaiting that callback.
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        // The repository translates the application-layer operator into the
                        // business-layer comparison operator before it is passed with the amount.
                        filter.FilterFinalOrdersByValue(Value.Value.Value,
                            _repository.TransformComparsionOperatorFromAlToBl(Value.Operator));
                        result = true;
                    });
                }
            }

            return result;
        }
    }
}
