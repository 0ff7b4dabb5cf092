/*
 * Adds a filter, joined with a leading "and", that narrows a package query to packages with
 * exactly the given name.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductPackageCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string OnlyPackageStatement = @" 
      and ProdPackU.PPU_Name = @ppuName";

        public void FilterOnlyProductPackage(string productPackageName)
        {
            AddFilter(new Filter(OnlyPackageStatement, new DbStringParameter("@ppuName", productPackageName, true)));
        }
    }
}
