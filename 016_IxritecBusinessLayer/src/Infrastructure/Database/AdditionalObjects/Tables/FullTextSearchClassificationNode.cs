/*
 * Passes the name FullTextSearchClassificationNode to the FullTextSearchTable base, which supplies
 * all of this class's behaviour.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class FullTextSearchClassificationNode : FullTextSearchTable
    {
        public FullTextSearchClassificationNode()
            : base("FullTextSearchClassificationNode") { }
    }
}
