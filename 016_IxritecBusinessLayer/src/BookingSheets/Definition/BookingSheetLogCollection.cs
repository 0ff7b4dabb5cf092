/*
 * Lists the booking sheet logs of one customer whose booking sheet deadline is the current date or
 * later, or has no deadline. Rows are ordered by no-sale time, newest first. Each item is loaded
 * by id through Load, which builds a BookingSheetLog with the collection's user. Callers can
 * narrow the list with a BookingSheetLogCollectionFilterBuilder.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   public class BookingSheetLogCollection: BusinessObjectCollection<int, BookingSheetLog>
   {
      #region Constructor

      private readonly User _user;

      /// <summary>
      /// Both condition fragments begin with "and", so they are concatenated as is. The current
      /// date is taken once here, so the deadline cutoff stays fixed for the collection's lifetime.
      /// </summary>
      internal BookingSheetLogCollection(Customer customer, User user)
         : base("BSL_ID", dataSource: DataSourceStatement, defaultConditionStatement: OnlyCustomerStatement + OnlyValidBookingSheetStatement, 
            defaultConditionParameters: new DbParameter[] { new DbIntParameter("customerId", customer.CustomerInternalId), new DbDateParameter("currentDateTimeBso", CurrentDateTime.Instance.Get()) })
      {
         _user = user;

         // Sets the booking sheet log with the most recent NoSaleDate first.

         SetItemsOrder(new SortingDescription("datetime(BookingSheetLog.BSL_NotSoldAt,'localtime')", SortingDirection.Descending));
      }

      #endregion

      #region Public Methods

      public BookingSheetLog GetBookingSheetLog(int bookingSheetLogInternalId)
      {
         return GetObjectByInternalId(bookingSheetLogInternalId);
      }

      public BookingSheetLog GetBookingSheetLogAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }

      public IEnumerable<int> LoadItems(BookingSheetLogCollectionFilterBuilder filterBuilder)
      {
         return base.LoadItems(filterBuilder);
      }

      /// <summary>
      /// The row is deleted first. If the delete throws, DeleteItem is not reached and the log
      /// stays in the collection.
      /// </summary>
      public void RemoveBookingSheetLog(BookingSheetLog bookingSheetLog)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteBookingSheetLog, true, new DbIntParameter("bsl_id", bookingSheetLog.BookingSheetLogInternalId));

         DeleteItem(bookingSheetLog);
      }

      #endregion

      #region Private code

      private const string DataSourceStatement =
@"
         BookingSheetLog
            join BookingSheet
              on BookingSheet.BS_ID = BookingSheetLog.BS_ID";

      private const string OnlyCustomerStatement =
@"
            and BookingSheetLog.CUS_ID = @customerId";

      /// <summary>
      /// date() drops the time of day, so a deadline falling on the current date still counts as
      /// valid.
      /// </summary>
      private const string OnlyValidBookingSheetStatement =
@"
         and (   (date(BookingSheet.BS_Deadline) >= date(@currentDateTimeBso))
              or 
                 (BookingSheet.BS_Deadline is NULL))";

      private const string DeleteBookingSheetLog =
@"
         delete from BookingSheetLog
         where BSL_ID = @bsl_id";

      /// <summary>
      /// Called by the base collection for each id it needs to materialise.
      /// </summary>
      protected override BookingSheetLog Load(int bookingSheetLogInternalId)
      {
         return new BookingSheetLog(bookingSheetLogInternalId, _user);
      }

      #endregion
   }
}
