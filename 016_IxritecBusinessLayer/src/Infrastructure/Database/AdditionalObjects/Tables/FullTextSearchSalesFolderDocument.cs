/*
 * Points the shared full-text filter building at the FullTextSearchSalesFolderDocument table,
 * unchanged.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal class FullTextSearchSalesFolderDocument : FullTextSearchTable
   {
      public FullTextSearchSalesFolderDocument() : base("FullTextSearchSalesFolderDocument")
      {
      }
   }
}
