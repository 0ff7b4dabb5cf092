/*
 * Common base for the discount presenters. It holds the business-layer definition, exposes it
 * internally as BlDiscount, and reads the description, quantity bounds and unit from it on each
 * access. Subclasses supply Type, Mode and the allowed-values flag.
 */
namespace Ixritec.ApplicationLayer.Discounts
{
    public abstract class DiscountDefinition
    {
        private readonly BusinessLayer.Discounts.DiscountDefinition _discountDefinition;

        /// <summary>
        /// The constructor is internal, so only this assembly can derive from the class.
        /// </summary>
        internal DiscountDefinition(BusinessLayer.Discounts.DiscountDefinition discountDefinition)
        {
            _discountDefinition = discountDefinition;
        }

        public abstract Documents.Orders.DiscountType Type { get; }
        public abstract bool HasSetOfAllowedValues { get; }
        public abstract DiscountMode Mode { get; }

        internal BusinessLayer.Discounts.DiscountDefinition BlDiscount => _discountDefinition;

        public string Description => _discountDefinition.Description;
        public decimal? MinQty => _discountDefinition.MinQty;
        public decimal? MaxQty => _discountDefinition.MaxQty;
        public string QtyUnit => _discountDefinition.QtyUnit;
    }
}
