/*
 * Points the shared full-text filter building at the FullTextSearchMessage table, unchanged.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal class FullTextSearchMessage : FullTextSearchTable
   {
      public FullTextSearchMessage() : base("FullTextSearchMessage")
      {
      }
   }
}
