/*
 * Loads one booking sheet log row, joined with its booking sheet, by internal id. Plain values are
 * copied at once, while the customer, activity, creator, no-sale reason and booking sheet
 * definition are wrapped in Lazy and built only on first access. The constructor must fill every
 * field before any lazy property is read. SetNoSaleReason writes a reason and the current time to
 * the row, then updates the in-memory copies to match.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   public class BookingSheetLog
   {
      #region Constructor

      private readonly User _user;

      /// <summary>
      /// Throws RecordNotFoundException when no row has this id. The user is kept and later handed
      /// to the booking sheet definition the log builds.
      /// </summary>
      internal BookingSheetLog(int bookingSheetLogInternalId, User user)
      {
         _user = user;

         using var bookingSheetLogDataReader = 
            DatabaseContext.Current.Database.ExecuteQueryTopOne(BookingSheetLogStatement, true, new DbIntParameter("bookingSheetLogId", bookingSheetLogInternalId));

         if (bookingSheetLogDataReader == null)
         {
            throw new RecordNotFoundException();
         }

         FillFieldsFromDataReader(bookingSheetLogDataReader);
      }

      #endregion

      #region Public methods

      public int BookingSheetLogInternalId { get; private set; }

      public Customer Customer => _customer.Value;

      public BookingSheetDefinition BookingSheetDefinition => _bookingSheetDefinition.Value;

      public CustomerActivity Activity => _activity.Value;

      public CodelistItem NoSaleReason => _noSaleReason.Value;

      public User Creator => _creator.Value;

      public DateTime? NoSaleDate { get; private set; }

      /// <summary>
      /// One timestamp is taken and used for both the database write and NoSaleDate, so memory and
      /// row agree. A null reason throws NullReferenceException while the arguments are built,
      /// before anything is written.
      /// </summary>
      public void SetNoSaleReason(CodelistItem noSaleReason)
      {
         var noSaleDate = CurrentDateTime.Instance.Get();

         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBookingSheetLogReasonStatement, true, new DbIntParameter("bsl_id", BookingSheetLogInternalId),
            new DbIntParameter("@bslNoSaleReason", noSaleReason.CodelistItemInternalId), new DbDateTimeParameter("@bslNotSoldAt", noSaleDate));

         // Runs only after the update succeeded, so a failing write leaves the old reason and date
         // in place. NoSaleReason then returns the given item without a codelist lookup.
         _noSaleReason = new Lazy<CodelistItem>(() => noSaleReason);
         NoSaleDate = noSaleDate;

      }

      #endregion

      #region Private code

      private const string BookingSheetLogStatement =
@"
         select BSL_ID as BookingSheetLogInternalId,
                BookingSheet.BS_ID as BookingSheetInternalId,
                BookingSheet.BS_IntType as IntType,
                BookingSheetLog.CUS_ID as CustomerId,
                BookingSheetLog.APP_ID as ActivityId,
                BookingSheetLog.BSL_CreatedBy as Creator,
                BookingSheetLog.BSL_NoSaleReason as NoSaleReason,
                BookingSheetLog.BSL_NotSoldAt as NoSaleDate
         from BookingSheetLog 
            join BookingSheet
              on BookingSheet.BS_ID = BookingSheetLog.BS_ID
         where BookingSheetLog.BSL_ID = @bookingSheetLogId";

      private const string UpdateBookingSheetLogReasonStatement =
@"
         update BookingSheetLog
           set BSL_NoSaleReason = @bslNoSaleReason,
               BSL_NotSoldAt = @bslNotSoldAt
         where BSL_ID = @bsl_id";

      private Lazy<User> _creator;
      private Lazy<CustomerActivity> _activity;
      private Lazy<Customer> _customer;
      private Lazy<BookingSheetDefinition> _bookingSheetDefinition;
      private Lazy<CodelistItem> _noSaleReason;

      /// <summary>
      /// Values are read out of the row now, because the reader is disposed when the constructor
      /// returns; the lambdas capture only these copies. Missing integer ids become 0 through
      /// GetValueOrDefault, except NoSaleReason, which keeps null.
      /// </summary>
      private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
      {

         BookingSheetLogInternalId = readerRow.GetIntValue("BookingSheetLogInternalId").GetValueOrDefault();
         NoSaleDate = readerRow.GetDateTimeValue("NoSaleDate");

         var creatorId = readerRow.GetIntValue("Creator").GetValueOrDefault();
         _creator = new Lazy<User>(() => new User(creatorId));

         var customerInternalId = readerRow.GetIntValue("CustomerId").GetValueOrDefault();
         _customer = new Lazy<Customer>(() => new Customer(customerInternalId));

         var activityInternalId = readerRow.GetIntValue("ActivityId").GetValueOrDefault();
         // Existence is checked at first access, so an activity deleted since loading yields null
         // instead of a failed load.
         _activity = new Lazy<CustomerActivity>(() =>
         {
            if (!Activities.Activity.CheckIfExists(activityInternalId))
            {
               return null;
            }

            return new CustomerActivity(activityInternalId);
         });

         var bookingSheetInternalId = readerRow.GetIntValue("BookingSheetInternalId").GetValueOrDefault();
         var intType = readerRow.GetStringValue("IntType");

         // The stored type string is converted eagerly, while the definition itself is built
         // lazily.
         var converter = new BookingSheetTypeToDbValueConverter();
         var bookingSheetType = converter.Convert(intType);

         _bookingSheetDefinition = new Lazy<BookingSheetDefinition>(() =>
         {
            BookingSheetDefinition bookingSheetDefinition = null;

            // Any type other than Official or Suggested leaves the definition null.
            switch (bookingSheetType)
            {
               case BookingSheetType.Official:
                  // Reading Customer here also forces the customer lazy to load.
                  bookingSheetDefinition = new OfficialBookingSheetDefinition(bookingSheetInternalId, Customer, _user);
                  break;
               case BookingSheetType.Suggested:
                  bookingSheetDefinition = new SuggestedBookingSheetDefinition(bookingSheetInternalId, Customer, _user);
                  break;
            }

            return bookingSheetDefinition;
         });

         var noSaleReasonId = readerRow.GetIntValue("NoSaleReason");
         // A log without a reason gives null and skips the codelist lookup.
         _noSaleReason = new Lazy<CodelistItem>(() =>
         {
            if (!noSaleReasonId.HasValue)
            {
               return null;
            }

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetDefinitionNoSaleReason, noSaleReasonId.Value);
         });

       
      }

      #endregion
   }
}
