/*
 * Adds optional conditions to a product availability query. Each method appends one fixed "and"
 * fragment through the base AddFilter, so filters combine by conjunction. Calling both
 * FilterComboProducts and FilterNonComboProducts produces a condition that no product can meet.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Warehouses
{
    public class ProductAvailabilityCollectionFilterBuilder :
        BusinessObjectCollectionFilterBuilder
    {
        #region Constants and Fields

        /// <summary>
        /// Keeps only products that have at least one ProdPackU row.
        /// </summary>
        private const string OnlyProductsWithPackageStatement =
            @"
         and exists (select ProdPackU.PPU_ID
                       from ProdPackU
                      where ProdPackU.PRD_ID = Product.PRD_ID)";
        private const string OnlyComboProductStatement =
            @"
         and Product.PRD_ComboProduct = 1";
        private const string OnlyNotComboProductStatement =
            @"
         and Product.PRD_ComboProduct = 0";
        #endregion


        #region Public Methods
        /// <summary>
        /// Restricts the query to products that have a package unit.
        /// </summary>
        public void FilterAvailabilitiesProductsWithPackage()
        {
            AddFilter(new Filter(OnlyProductsWithPackageStatement));
        }
        /// <summary>
        /// Restricts the query to products flagged as combo.
        /// </summary>
        public void FilterComboProducts()
        {
            AddFilter(new Filter(OnlyComboProductStatement));
        }
        /// <summary>
        /// Restricts the query to products not flagged as combo.
        /// </summary>
        public void FilterNonComboProducts()
        {
            AddFilter(new Filter(OnlyNotComboProductStatement));
        }

        #endregion
    }
}
