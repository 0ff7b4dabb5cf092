/*
 * Points the shared full-text filter building at the FullTextSearchCustomerModificationRequest
 * table without changing it.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal class FullTextSearchCustomerModificationRequest : FullTextSearchTable
   {
      public FullTextSearchCustomerModificationRequest() : base("FullTextSearchCustomerModificationRequest")
      {
      }
   }
}
