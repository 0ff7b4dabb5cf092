/*
 * Adds the delivery-date condition to a quota id query. A quota is kept when its ValidFrom to
 * ValidTill window, compared by date and open where a bound is null, contains the delivery date; a
 * null delivery date keeps every quota.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Products.Quota
{
    internal class ProductQuotaFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string DeliveryDateConditionStatement = @"
            and (@deliveryDate is null 
                or 
                (coalesce(date(ProductQuota.PQ_ValidFrom), date(@deliveryDate)) <= date(@deliveryDate)
                and 
                coalesce(date(ProductQuota.PQ_ValidTill), date(@deliveryDate)) >= date(@deliveryDate)))";
        internal void FilterByDeliveryDate(DateTime? deliveryDate)
        {
            AddFilter(new Filter(DeliveryDateConditionStatement, new DbDateParameter("deliveryDate", deliveryDate)));
        }
    }
}
