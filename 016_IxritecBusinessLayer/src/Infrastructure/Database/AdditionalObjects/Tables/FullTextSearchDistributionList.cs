/*
 * Points the shared full-text filter building at the FullTextSearchDistributionList table,
 * unchanged.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal class FullTextSearchDistributionList : FullTextSearchTable
   {
      public FullTextSearchDistributionList() : base("FullTextSearchDistributionList")
      {
      }
   }
}
