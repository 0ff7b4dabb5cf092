/*
 * Points the shared full-text filter building at the FullTextSearchGroup table; task filters reuse
 * it.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal class FullTextSearchGroup : FullTextSearchTable
   {
      public FullTextSearchGroup() : base("FullTextSearchGroup")
      {
      }
   }
}
