/*
 * Adds a full-text search restriction to an attachment collection filter. The restriction is built
 * by a FullTextSearchAttachments helper and registered through the base builder's AddFilter. A
 * builder prepared this way is what AttachmentCollection.LoadItems accepts.
 */
namespace Ixritec.BusinessLayer.Attachments
{
    using Ixritec.BusinessLayer.Activities;
    using Ixritec.BusinessLayer.Attachments;
    using Ixritec.BusinessLayer.Codelists;
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database;
    using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
    using Ixritec.BusinessLayer.Products;
    using Ixritec.BusinessLayer.Tasks;
    using Ixritec.BusinessLayer.Users;

    /// <summary>
    /// Wraps a collection filter building.
    /// </summary>
    public class AttachmentCollcetionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Applies full text filter on the collection.
        /// </summary>
        /// <param name="searchText">The full text search string.</param>
        public void FilterAttachmentsUsingFulltext(string searchText)
        {
            // A new helper is created on each call, so nothing carries over between searches.
            var fullTextSearch = new FullTextSearchAttachments();
            // DL_ID is the DocLib key column, the same column AttachmentCollection uses as its
            // key.
            this.AddFilter(fullTextSearch.GetFilter(searchText, "DL_ID"));
        }
    }
}
