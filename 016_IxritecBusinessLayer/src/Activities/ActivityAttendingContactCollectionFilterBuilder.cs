/*
 * Carries the search text that ActivityAttendingContactCollection turns into a fulltext search on
 * customer contacts.
 */
namespace Ixritec.BusinessLayer.Activities
{
   using Ixritec.BusinessLayer.Customers;
   using Ixritec.BusinessLayer.Infrastructure;

   /// <summary>
   /// Creates a filter for ActivityAttendingContact collections.
   /// </summary>
   public class ActivityAttendingContactCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      internal string SearchText { get; private set; }

      public void FilterCustomerContactsUsingFulltext(string searchText)
      {
         this.SearchText = searchText;
      }
   }
}
