/*
 * Discount data source for pricing. It loads all discounts for a document's settings as an
 * int-keyed dictionary, honouring a pricing cancellation token, lists one discount's product
 * assignment ids, and lists customer group ids, each paired with two optional dates.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository
{
    internal interface IDiscountRepository
    {
        Dictionary<int, Discount> GetAllDiscount(DocumentSettings documentSettings, PricingCancellationToken cancelTokenSource);
        List<int> GetProductAssignmentIds(Discount discount);
        List<Tuple<int, DateTime?, DateTime?>> GetCustomerGroupIds();
    }
}
