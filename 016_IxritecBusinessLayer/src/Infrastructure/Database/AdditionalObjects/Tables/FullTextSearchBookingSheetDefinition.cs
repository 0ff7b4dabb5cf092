/*
 * Passes the name FullTextSearchBookingSheetDefinition to the FullTextSearchTable base, which
 * supplies all of this class's behaviour.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class FullTextSearchBookingSheetDefinition : FullTextSearchTable
    {
        public FullTextSearchBookingSheetDefinition()
            : base("FullTextSearchBookingSheetDefinition") { }
    }
}
