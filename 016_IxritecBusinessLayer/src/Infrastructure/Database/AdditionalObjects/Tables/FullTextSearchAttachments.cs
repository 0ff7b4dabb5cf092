/*
 * Passes the name FullTextSearchAttachment to the FullTextSearchTable base, which supplies all of
 * this class's behaviour.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class FullTextSearchAttachments : FullTextSearchTable
    {
        public FullTextSearchAttachments()
            : base("FullTextSearchAttachment") { }
    }
}
