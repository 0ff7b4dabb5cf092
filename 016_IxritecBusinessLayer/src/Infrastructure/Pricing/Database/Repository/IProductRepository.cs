/*
 * Product source for pricing: one product by id and sales team, its group ids with two optional
 * dates each, and its packagings as string-to-int pairs.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository
{
    internal interface IProductRepository
    {
        Product GetProduct(int productInternalId, int salesTeamId);

        List<Tuple<int, DateTime?, DateTime?>> GetGroupIds(int productInternalId, int salesTeamId);

        Dictionary<string, int> GetPackagings(int productInternalId);
    }
}
