/*
 * A collection of products: each constructor hands one filter source (a product group, sales team,
 * booking sheet definition, or compensation draft with an optional flag) to ProductCollectionBase.
 */
using System.Security.Cryptography.X509Certificates;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductCollection : ProductCollectionBase<Product>
    {
        public ProductCollection()
        {
        }

        internal ProductCollection(int productGroup) : base(productGroup)
        {
        }

        internal ProductCollection(SalesTeam salesTeam) : base(salesTeam)
        {
        }

        internal ProductCollection(BookingSheetDefinition bookingSheet) : base(bookingSheet)
        {
        }

        internal ProductCollection(CompensationDraft compensationDraft, int? flag) : base(compensationDraft, flag)
        {
        }

        /// <summary>
        /// Builds one Product for each product id.
        /// </summary>
        protected override Product CreateInstance(int productId)
        {
            return new Product(productId);
        }
    }
}
