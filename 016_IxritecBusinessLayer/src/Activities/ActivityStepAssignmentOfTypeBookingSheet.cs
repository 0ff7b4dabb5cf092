/*
 * Represents a step assignment whose work item is a booking sheet definition, and decides when
 * such a step counts as completed. Completion comes from data already recorded on the activity: a
 * booking sheet log or, failing that, a non-cancelled booking sheet order for the same definition.
 * MarkAsCompleted inserts a fulfillment row when one of these exists. For a step that is already
 * fulfilled, it only rewrites the linked order header id when that id changed. The order header id
 * lives in a field that MarkAsCompleted and MarkAsNotCompleted update and the BookingSheetOrder
 * property reads.
 */
using System.Linq;

using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities
{
   public class ActivityStepAssignmentOfTypeBookingSheet : ActivityStepAssignment
   {
      #region Properties
      /// <summary>
      /// On first access, reads all booking sheet definitions for the activity's customer and user
      /// and picks the one with this id. It then sets the step's cost center as that definition's
      /// parent cost center and caches the object for later calls.
      /// </summary>
      public BookingSheetDefinition BookingSheet
      {
         get 
         {
            if (_bookingSheet == null)
            {
               var values = new BookingSheetDefinitionCollection(_activity.Customer, _activity.User, false);
               values.LoadItems();
               _bookingSheet = values.GetBookingSheetDefinition(_bookingSheetInternalId);
               _bookingSheet.ParentCostCenter = this.CostCenter;
            }
            return _bookingSheet;
         }
      }

      /// <summary>
      /// Not cached: each access reloads the order collection, and the property returns null while
      /// no order header id is linked.
      /// </summary>
      public BookingSheetOrder BookingSheetOrder
      {
         get
         {
            BookingSheetOrder value = null;
            if (_bookingSheetOrderHeaderInternalId.HasValue)
            {
               var values = new BookingSheetOrderCollection(_activity.Customer, _activity.User);
               values.LoadItems();
               value = values.GetBookingSheetOrder(_bookingSheetOrderHeaderInternalId.Value);
            }
            return value;
         }
      }
      #endregion

      #region Constructor
      internal ActivityStepAssignmentOfTypeBookingSheet(int activityStepInternalId, 
                                                        int activityStepAssignmentInternalId,
                                                        int sequenceNumber,
                                                        int? activityStepFulfillmentInternalId,
                                                        CustomerActivity activity,
                                                        int bookingSheetInternalId,
                                                        int? bookingSheetOrderHeaderInternalId,
                                                        CodelistItem costCenter)
                                            : base(activityStepInternalId,
                                                   activityStepAssignmentInternalId,
                                                   sequenceNumber,
                                                   activityStepFulfillmentInternalId,
                                                   costCenter)
      {
         _bookingSheetOrderHeaderInternalId = bookingSheetOrderHeaderInternalId;
         _activity = activity;
         _bookingSheetInternalId = bookingSheetInternalId;
      }
      #endregion

      #region Public Methods
      public override ActivityStepAssignmentType Type
      {
         get { return ActivityStepAssignmentType.BookingSheet; }
      }

      /// <summary>
      /// Looks for evidence in a fixed order: a log first, and an order only when no log exists. If
      /// neither exists, nothing is written and the step stays uncompleted.
      /// </summary>
      public override void MarkAsCompleted(User user)
      {
         int? bookingSheetOrderHeaderInternalId = null;
         int? bookingSheetLogInternalId = null;

         var logsCollection = new BookingSheetLogCollection(_activity.Customer, _activity.User);
         var logFilter = new BookingSheetLogCollectionFilterBuilder();
         logFilter.FilterBookingSheetLogsWithDefinition(new BookingSheetDefinition[]{this.BookingSheet});
         logFilter.FilterBookingSheetLogsCreatedOnActivity(_activity);
         logsCollection.LoadItems(logFilter);
         // Only the first matching log is used; its id decides whether a fulfillment is inserted
         // but is never stored.
         var log = logsCollection.FirstOrDefault();

         if (log != null)
         {
            bookingSheetLogInternalId = log.BookingSheetLogInternalId;      
         }
         else
         {
            var ordersCollection = new BookingSheetOrderCollection(_activity.Customer, _activity.User);
            var orderFilter = new BookingSheetOrderCollectionFilterBuilder();
            orderFilter.FilterBookingSheetOrdersWithDefinition(new BookingSheetDefinition[] { this.BookingSheet });
            orderFilter.FilterBookingSheetOrderCreatedOnActivity(_activity);
            // Cancelled orders do not count toward completion.
            orderFilter.FilterNotCancelledBookingSheetOders();
            ordersCollection.LoadItems(orderFilter);
            var order = ordersCollection.FirstOrDefault();

            if (order != null)
            {
               bookingSheetOrderHeaderInternalId = order.BookingSheetOrderInternalId;
            }
         }

         // An existing fulfillment is never duplicated; only its BSOH_ID is brought in line with
         // the order just found. Example: a stored header 5 and a newly found order 7 update the
         // row to 7, while a found order 5 writes nothing.
         if (this.ActivityStepFulfillmentInternalId.HasValue)
         {
           if (_bookingSheetOrderHeaderInternalId != bookingSheetOrderHeaderInternalId)
           {
              _bookingSheetOrderHeaderInternalId = bookingSheetOrderHeaderInternalId;

              DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCompletedStatement,
                                                               cacheCommand: true,
                                                               parameters: new DbParameter[]
                                                               {
                                                                  new DbIntParameter("activityStepFulfillmentInternalId", this.ActivityStepFulfillmentInternalId),
                                                                  new DbIntParameter("activityStepInternalId", this.ActivityStepInternalId),
                                                                  new DbIntParameter("activityInternalId", this._activity.GetActivityInternalId()),
                                                                  new DbIntParameter("bookingSheetOrderHeaderInternalId", _bookingSheetOrderHeaderInternalId),
                                                                  new DbIntParameter("bookingSheetInternalId", _bookingSheetInternalId)
                                                               });
           }
         }
         else if (bookingSheetOrderHeaderInternalId.HasValue || bookingSheetLogInternalId.HasValue)
         {
            // Reached when the step is not yet fulfilled and either a log or an order was found; a
            // log alone inserts the fulfillment with a null order header.
            _bookingSheetOrderHeaderInternalId = bookingSheetOrderHeaderInternalId;
            var idGenerator = new DatabaseIdGenerator(user.Device);

            // The new id is generated for the user's device and stored on the assignment before
            // the insert runs, so the row and the object hold the same value.
            this.ActivityStepFulfillmentInternalId = idGenerator.GenerateTabId(Infrastructure.Database.IdGenerator.DatabaseTable.ActivityStepFulfillment);

            DatabaseContext.Current.Database.ExecuteNonQuery(MarkAsCompletedStatement,
                                                             cacheCommand: true,
                                                             parameters: new DbParameter[]
                                                             {
                                                                new DbIntParameter("activityStepFulfillmentInternalId", this.ActivityStepFulfillmentInternalId),
                                                                new DbIntParameter("activityStepInternalId", this.ActivityStepInternalId),
                                                                new DbIntParameter("activityInternalId", this._activity.GetActivityInternalId()),
                                                                new DbDateTimeParameter("dateCreated", CurrentDateTime.Instance.Get()),
                                                                new DbIntParameter("bookingSheetOrderHeaderInternalId", _bookingSheetOrderHeaderInternalId),
                                                                new DbIntParameter("bookingSheetInternalId", _bookingSheetInternalId)
                                                             });
         }
      }

      /// <summary>
      /// Also clears the linked order header, so a later BookingSheetOrder access returns null.
      /// </summary>
      public override void MarkAsNotCompleted()
      {
         base.MarkAsNotCompleted();
         _bookingSheetOrderHeaderInternalId = null;
      }
      #endregion

      #region Constants
      /// <summary>
      /// Records the booking sheet definition together with the optional order header that
      /// completed the step.
      /// </summary>
      private const string MarkAsCompletedStatement =
@"
         INSERT INTO AppointmentStepFulfillment
                (ASF_ID,
                 AS_ID,
                 APP_ID,
                 ASF_Created,
                 BS_ID,
                 BSOH_ID)
                values
                (@activityStepFulfillmentInternalId,
                 @activityStepInternalId,
                 @activityInternalId,
                 @dateCreated,
                 @bookingSheetInternalId,
                 @bookingSheetOrderHeaderInternalId)";

      /// <summary>
      /// Matches the fulfillment by its id and also by step, activity and booking sheet, and
      /// changes only the order header column.
      /// </summary>
      private const string UpdateCompletedStatement =
@"
         UPDATE AppointmentStepFulfillment
            SET BSOH_ID = @bookingSheetOrderHeaderInternalId
          WHERE ASF_ID = @activityStepFulfillmentInternalId
            AND AS_ID = @activityStepInternalId
            AND APP_ID = @activityInternalId
            AND BS_ID = @bookingSheetInternalId";
      #endregion

      #region Fields
      /// <summary>
      /// Supplies the customer, user and internal id for every lookup and write in this class.
      /// </summary>
      private readonly CustomerActivity _activity;
      private readonly int _bookingSheetInternalId;
      /// <summary>
      /// Starts from the value the factory read from the joined fulfillment and is null while no
      /// order is linked.
      /// </summary>
      private int? _bookingSheetOrderHeaderInternalId;
      /// <summary>
      /// Lazily filled cache behind the BookingSheet property.
      /// </summary>
      private BookingSheetDefinition _bookingSheet;
      #endregion      
   }
}
