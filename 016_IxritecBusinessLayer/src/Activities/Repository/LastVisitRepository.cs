/*
 * Keeps a per-customer, per-user last-visit timestamp in CustomerExt. It inserts the row with
 * CUE_FLAGS set to 0 when none exists, and otherwise updates only CUE_LASTVISIT.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;


namespace Ixritec.BusinessLayer.Activities.Repository
{
   internal  class LastVisitRepository
   {
      private const string SelectCustomerExItem = @"
         select CustomerExt.CUS_ID 
           from CustomerExt 
          where CustomerExt.CUS_ID = @customerId
            and CustomerExt.USR_ID = @userId";

      private const string InsertCustomerExItem = @"
         insert into CustomerExt 
         (CUS_ID, 
          USR_ID, 
          CUE_LASTVISIT,
          CUE_FLAGS) 
         values 
         (@customerId,
          @userId,
          @dateLastVisit,
          0)";

      private const string UpdateCustomerExItem = @"
         update CustomerExt
            set CUE_LASTVISIT = @dateLastVisit 
          where CUS_ID = @customerId
            and USR_ID = @userId";

      /// <summary>
      /// The stamp is the current time from CurrentDateTime, not a time taken from the activity,
      /// which supplies only the customer. The owner passed in decides whose row is written.
      /// </summary>
      internal void SetLastVisit(CustomerActivity activity, User userOwner)
      {
         using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectCustomerExItem, false,
            new DbIntParameter("customerId", activity.Customer.CustomerInternalId),
            new DbIntParameter("userId", userOwner.UserInternalId)))
         {
            // Existence is judged only by whether any row comes back for the customer and user
            // pair.
            if (dataReaderRow == null)
            {
               // A new row starts with CUE_FLAGS 0; the update branch leaves existing flags
               // untouched.
               DatabaseContext.Current.Database.ExecuteNonQuery(InsertCustomerExItem, false,
                  new DbIntParameter("customerId", activity.Customer.CustomerInternalId),
                  new DbIntParameter("userId", userOwner.UserInternalId),
                  new DbDateTimeParameter("dateLastVisit", CurrentDateTime.Instance.Get()));
            }
            else
            {
               DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCustomerExItem, false,
                  new DbDateTimeParameter("dateLastVisit", CurrentDateTime.Instance.Get()),
                  new DbIntParameter("customerId", activity.Customer.CustomerInternalId),
                  new DbIntParameter("userId", userOwner.UserInternalId));
            }
         }
      }
   }
}
