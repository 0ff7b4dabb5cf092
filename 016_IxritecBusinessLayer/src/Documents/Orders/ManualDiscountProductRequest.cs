/*
 * Tracks one request for the manual discounts available to a product on an order draft. Post
 * schedules the load once through the draft's pricing repository. OnDiscountsLoaded stores the
 * result and raises DiscountsLoaded, after which GetManualDiscounts can build the definitions.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class ManualDiscountProductRequest
    {
        private readonly OrderDraft _orderDraft;
        private readonly Product _product;
        private readonly CodelistItem _rowType;
        private IEnumerable<Discount> _discounts;
        private bool _wasRequested;
        private bool _wasDiscountsLoaded;

        internal ManualDiscountProductRequest(OrderDraft orderDraft, Product product, CodelistItem rowType)
        {
            _orderDraft = orderDraft;
            _product = product;
            _rowType = rowType;
            Identifier = DocumentItem.IdentifierForProduct(product, rowType);
        }

        public string Identifier { get; private set; }

        public event EventHandler DiscountsLoaded;

        /// <summary>
        /// The first call schedules loading. Later calls re-raise DiscountsLoaded with the stored
        /// discounts once they have arrived, and do nothing while the load is still pending.
        /// </summary>
        public void Post()
        {
            if (!_wasRequested)
            {
                _wasRequested = true;

                _orderDraft.CommonPricingRepository.ScheduleManualDiscountsLoading(_product, _rowType);
            }
            else if (_wasDiscountsLoaded)
            {
                OnDiscountsLoaded(_discounts);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException until both a request and a load have happened. Only
        /// discounts flagged as manual become definitions, so the list can be empty.
        /// </summary>
        public List<DiscountDefinition> GetManualDiscounts()
        {
            if (!_wasRequested || !_wasDiscountsLoaded)
            {
                throw new InvalidOperationException();
            }

            var discountDefinitions = new List<DiscountDefinition>();
            foreach (var discount in _discounts)
            {
                if (discount.ManualDiscount)
                {
                    discountDefinitions.Add(DiscountDefinitionCollection.CreateDiscountDefinition(discount.DiscountInternalId));
                }
            }

            return discountDefinitions;
        }

        /// <summary>
        /// Overwrites any earlier result and raises the event on each call.
        /// </summary>
        internal void OnDiscountsLoaded(IEnumerable<Discount> discounts)
        {
            _discounts = discounts;
            _wasDiscountsLoaded = true;

            DiscountsLoaded?.Invoke(this, EventArgs.Empty);
        }
    }
}
