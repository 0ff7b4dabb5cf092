/*
 * Points the shared full-text filter building at the FullTextSearchSalesFolderLabelNode table,
 * unchanged.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal class FullTextSearchSalesFolderLabelNode : FullTextSearchTable
   {
      public FullTextSearchSalesFolderLabelNode() : base("FullTextSearchSalesFolderLabelNode")
      {
      }
   }
}
