using System.Collections.Generic;

using Ixritec.BusinessLayer.Documents.Invoices;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Invoices
{
    /// <summary>
    /// Represents itemized data about a invoice item.
    /// </summary>
    public class InvoiceItemCollection : BusinessObjectCollection<int, InvoiceItem>
    {
        /// <summary>
        /// The literal type 1 passed below limits the rows of this invoice to one row type.
        /// </summary>
        private const string OnlyInvoiceRowStatement = @"
         AND OrderRow.ORD_TID = @documentInternalId
         AND OrderRow.ORDR_IntType = @invoiceItemIntTypes";

        private readonly Invoice _invoice;

        /// <summary>
        /// The collection queries with the invoice's id as it is now, so the invoice must already
        /// be filled.
        /// </summary>
        internal InvoiceItemCollection(Invoice invoice) :
            base("ORDR_Id", "OrderRow", OnlyInvoiceRowStatement,
                 new DbIntParameter("documentInternalId", invoice.InvoiceInternalId),
                 new DbIntParameter("invoiceItemIntTypes", (int)OrderItemIntType.Normal))
        {
            _invoice = invoice;
        }

        /// <summary>
        /// Gets the invoice item object given its internal identifier.
        /// </summary>
        /// <param name="invoiceItemInternalId">The internal identifier of the invoice item.</param>
        /// <returns>The invoice item related to this internal identifier.</returns>
        public InvoiceItem GetInvoiceItem(int invoiceItemInternalId) =>
            GetObjectByInternalId(invoiceItemInternalId);

        /// <summary>
        /// Gets the invoice item object given its index in the collection.
        /// </summary>
        /// <param name="index">The index of the invoice item in the collection.</param>
        /// <returns>The invoice item located at the specified position in the collection.</returns>
        public InvoiceItem GetInvoiceItemAtIndex(int index) =>
            GetObjectAtIndex(index);

        /// <summary>
        /// Loads the collection if the filter builder has any change since the last time it was loaded.
        /// </summary>
        /// <param name="filterBuilder">The builder that constructs the filter that will be used to obtain the items.</param>
        /// <remarks>
        /// It will re-load the collection, if the refresh was forced in the <paramref name="filterBuilder"/>.
        /// </remarks>
        public IEnumerable<int> LoadItems(InvoiceItemCollectionFilterBuilder filterBuilder)
        {
            // The full-text filter is added on every load and needs the invoice's customer and
            // sales team, so both lazies are loaded here.
            filterBuilder.SetParametersForFilters(_invoice.Customer, _invoice.SalesTeam);
            return LoadItems((BusinessObjectCollectionFilterBuilder)filterBuilder);
        }

        protected override InvoiceItem Load(int invoiceItemInternalId)
        {
            return new InvoiceItem(_invoice.InvoiceInternalId, invoiceItemInternalId);
        }
    }

    /// <summary>
    /// Represents builds filters over invoice item collection.
    /// </summary>
    public class InvoiceItemCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Null means no full-text filter was requested.
        /// </summary>
        private string _fullTextSearch;

        /// <summary>
        /// Includes the products which match the given search text (using the Fulltext engine).
        /// </summary>
        /// <param name="searchText">The search text to use.</param>
        public void FilterOrderProductsUsingFulltext(string searchText)
        {
            _fullTextSearch = searchText;
        }

        internal void SetParametersForFilters(Customers.Customer customer, SalesTeams.SalesTeam salesTeam)
        {
            // An empty string is not null, so it still adds a filter.
            if (_fullTextSearch != null)
            {
                var fullTextSearchProduct = FullTextSearchProduct.Instance;

                // Matches the search against the product ids of the rows.
                AddFilter(fullTextSearchProduct.GetFilter(_fullTextSearch, "OrderRow.PRD_ID", customer, salesTeam));
            }
        }
    }
}
