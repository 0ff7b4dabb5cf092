/*
 * Points the shared full-text filter building at the FullTextSearchForm table, unchanged.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal class FullTextSearchForm : FullTextSearchTable
   {
      public FullTextSearchForm() : base("FullTextSearchForm")
      {
      }
   }
}
