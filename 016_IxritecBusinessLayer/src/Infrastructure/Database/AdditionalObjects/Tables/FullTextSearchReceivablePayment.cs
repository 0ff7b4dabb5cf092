/*
 * Points the shared full-text filter building at the FullTextSearchReceivablePayment table,
 * unchanged.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal class FullTextSearchReceivablePayment : FullTextSearchTable
   {
      public FullTextSearchReceivablePayment() : base("FullTextSearchReceivablePayment")
      {
      }
   }
}
