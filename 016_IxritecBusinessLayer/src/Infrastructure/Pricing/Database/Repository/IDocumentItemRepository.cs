/*
 * Document item source for pricing. Given a document id, it lists the item ids, builds one
 * DocumentItem from the document id, item id, sales team, product storage and pricing settings,
 * and reads an item's manual discount values as an int-to-decimal map.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository
{
    internal interface IDocumentItemRepository
    {
        DocumentItem GetDocumentItem(string documentInternalId, int documentItemInternalId, int salesTeamInternalId, ProductStorage productStorage, PricingSettings pricingSettings);
        IEnumerable<int> GetDocumentItemIds(string documentInternalId);
        Dictionary<int, decimal> GetManualDiscountsValues(string documentInternalId, int documentItemInternalId);
    }
}
