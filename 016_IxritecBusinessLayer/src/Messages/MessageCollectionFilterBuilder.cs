/*
 * Lets a message collection be narrowed by full-text search. The filter from FullTextSearchMessage
 * is tied to Message.MSG_ID, the key column MessageCollection passes to its base.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Messages
{
    public class MessageCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        public void FilterMessagesUsingFulltext(string searchText)
        {
            var fullTextMessages = new FullTextSearchMessage();
            AddFilter(fullTextMessages.GetFilter(searchText, "Message.MSG_ID"));
        }
    }
}
