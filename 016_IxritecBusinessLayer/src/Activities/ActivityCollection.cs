/*
 * Lists activities stored in the Appointment table with primary key APP_ID. It keeps only
 * appointments that have a user and whose customer shares an ST with the current user, or that
 * have no customer. New activities are added through the AddActivity overloads. Removal checks
 * ownership and delete rules before deleting. Load picks the activity type from whether the
 * appointment has a customer.
 */
namespace Ixritec.BusinessLayer.Activities
{
   using System.Collections.Generic;
   using System.Linq;

   using Ixritec.BusinessLayer.Customers;
   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Database;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
   using Ixritec.BusinessLayer.Users;

   /// <summary>
   /// The collection for activities
   /// </summary>
   public class ActivityCollection : BusinessObjectCollection<int, Activity>
   {
      private const string OnlyMultiSTStatement = @"
         and (exists (select User_tabST.ST_ID
                     from User_tabST
                            join CustomerST
                              on CustomerST.CUS_ID = Appointment.CUS_ID
                             and CustomerST.ST_ID = User_tabST.ST_ID
                     where User_tabST.USR_ID = @userId)
              or
              Appointment.CUS_ID is null)";
      private const string OnlyUserIsNotEmptyStatement = @"
          and Appointment.USR_ID is not null ";

      private const string ActivityCustomerStatement =
                  @"
         select Appointment.CUS_ID as CustomerId
         from Appointment
         where Appointment.APP_ID = @app_id";

      private readonly User _user;

      /// <summary>
      /// Orders by start time, converted with SQLite's datetime 'localtime' modifier, then by
      /// customer id.
      /// </summary>
      public ActivityCollection(User user)
         : base("APP_ID", "Appointment", OnlyMultiSTStatement + OnlyUserIsNotEmptyStatement, new DbIntParameter("userId", user.UserInternalId))
      {
         this._user = user;
         this.SetItemsOrder(new SortingDescription("datetime(Appointment.APP_START,'localtime')", SortingDirection.Ascending), new SortingDescription("Appointment.CUS_ID", SortingDirection.Ascending));
      }

      /// <summary>
      /// Loads activities for a customer filtered by activity statuses.
      /// </summary>
      internal ActivityCollection(User user, Customer customer, IEnumerable<ActivityStatus> statuses)
         : base("APP_ID", "Appointment", OnlyMultiSTStatement + OnlyUserIsNotEmptyStatement, new DbIntParameter("userId", user.UserInternalId))
      {
         _user = user;

         // Each condition is the first filter of a new builder, added as a default condition
         // alongside the ST and user conditions. A null argument adds no condition.
         if (statuses != null)
         {
            var activityCollectionFilterBuilder = new ActivityCollectionFilterBuilder();
            activityCollectionFilterBuilder.FilterActivitiesWithStatuses(statuses);
            this.AddDefaultCondition(activityCollectionFilterBuilder.GetFilters().First().WhereStatement, activityCollectionFilterBuilder.GetFilters().First().Parameters.ToArray());
         }

         if (customer != null)
         {
            var activityCollectionFilterBuilder = new ActivityCollectionFilterBuilder();
            activityCollectionFilterBuilder.FilterActivitesForCustomer(customer);
            this.AddDefaultCondition(
               activityCollectionFilterBuilder.GetFilters().First().WhereStatement, activityCollectionFilterBuilder.GetFilters().First().Parameters.ToArray());
         }

         // Unlike the public constructor, sorts by start time only.
         this.SetItemsOrder(new SortingDescription("datetime(Appointment.APP_START,'localtime')", SortingDirection.Ascending));
      }

      public Activity GetActivity(int activityInternalId)
      {
         return this.GetObjectByInternalId(activityInternalId);
      }

      public Activity GetActivityAtIndex(int index)
      {
         return this.GetObjectAtIndex(index);
      }

      /// <summary>
      /// Create a customer activity
      /// </summary>
      public CustomerActivity AddActivity(Customer customer)
      {
         var activity = new CustomerActivity(customer, this._user, this);

         this.InsertItem(activity);
         return activity;
      }

      /// <summary>
      /// Create a activity without reference to a customer
      /// </summary>
      public NonCustomerActivity AddActivity()
      {
         var activity = new NonCustomerActivity(this._user, this, null);

         this.InsertItem(activity);
         return activity;
      }

      /// <summary>
      /// Create a activity without reference to a customer
      /// </summary>
      public NonCustomerActivity AddActivity(int activityInternId)
      {
         var activity = new NonCustomerActivity(this._user, this, activityInternId);
         this.InsertItem(activity);
         return activity;
      }

      /// <summary>
      /// Delete an activity of the collection
      /// </summary>
      public void RemoveActivity(Activity activity, User user)
      {
         // A customer activity may be removed only by its own user. An activity without a customer
         // may be removed only by its organizer; a null organizer is rejected.
         if (activity.RelatedEntity == RelatedEntity.Customer && ((CustomerActivity)activity).User.UserInternalId != user.UserInternalId)
         {
            throw new System.ArgumentException();
         }

         if (activity.RelatedEntity == RelatedEntity.None)
         {
            if (((NonCustomerActivity)activity).OrganizedBy == null
                || ((NonCustomerActivity)activity).OrganizedBy.UserInternalId != user.UserInternalId)
            {
               throw new System.ArgumentException();
            }
         }

         if (!activity.AllowedDelete)
         {
            throw new System.InvalidOperationException();
         }

         // A customer activity that still has an object on it is never deleted.
         if (activity.RelatedEntity == RelatedEntity.Customer && activity.IsAnyObjectOnActivity())
         {
            throw new System.InvalidOperationException("Delete is not allowed. Any object on activity.");
         }

         // Delete runs before DeleteItem, so if Delete throws, the item stays in the collection.
         activity.Delete();

         this.DeleteItem(activity);
      }

      /// <summary>
      /// Loads the specified activities in appropriate order. 
      /// To receive records primary keys <see cref="BusinessObjectCollection{TPrimaryKey,TObject}.GetPrimaryKeyOfIndex(int)"/>.
      /// </summary>
      /// <param name="filterBuilder">The filter.</param>
      public new IEnumerable<int> LoadItems(ActivityCollectionFilterBuilder filterBuilder)
      {
         return base.LoadItems(filterBuilder);
      }

      /// <summary>
      /// Replaces the current order with planned end time, latest first.
      /// </summary>
      internal void OrderByPlannedEndDesc()
      {
         this.SetItemsOrder(new SortingDescription("datetime(Appointment.APP_END,'localtime')", SortingDirection.Descending));
      }

      /// <summary>
      /// Does nothing until the activity has an id.
      /// </summary>
      internal void SetPrimaryKey(Activity activity)
      {
         if (activity.ActivityInternalId.HasValue)
         {
            SetPrimaryKey(activity, activity.ActivityInternalId.Value);
         }
      }

      /// <summary>
      /// Reads only the customer id of the appointment. A null customer id yields a
      /// NonCustomerActivity; any value yields a CustomerActivity.
      /// </summary>
      protected override Activity Load(int primaryKey)
      {
         using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(ActivityCustomerStatement, true, new DbIntParameter("app_id", primaryKey)))
         {
            int? customerId = reader.GetIntValue("CustomerId");
            if (customerId == null)
            {
               return new NonCustomerActivity(primaryKey);
            }
            return new CustomerActivity(primaryKey);
         }
      }
   }
}
