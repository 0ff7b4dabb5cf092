/*
 * Points the shared full-text filter building at the FullTextSearchPayment table, unchanged.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal class FullTextSearchPayment : FullTextSearchTable
   {
      public FullTextSearchPayment() : base("FullTextSearchPayment")
      {
      }
   }
}
