/*
 * Writes the header row of a receivable payment through the shared
 * DatabaseContext.Current.Database, one insert per call. The caller supplies both ids, the user
 * and the optional trip and activity links. The row starts in status Created, unprinted, and
 * stamped with the current time.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.ReceivablePayments.Repository
{
    class ReceivablePaymentRepository
    {
        private const string InsertPaymentStatement = @"
         insert into receivablePayment(
         RP_TID, 
         RP_ID, 
         RP_Date, 
         RP_Sum, 
         RP_Status, 
         RP_Printed, 
         CUS_ID, 
         USR_ID,
         TRIP_ID,
         APP_ID)
         values (
         @rpTid,
         @rpId,
         @rpDate,
         @rpSum,
         @rpStatus,
         @rpPrinted,
         @customerId,
         @userId,
         @tripId,
         @activityId)";

        /// <summary>
        /// The payment sum is stored as given. A null trip or activity passes a null id to its
        /// parameter instead of throwing.
        /// </summary>
        internal void InsertReceivablePayment(EditableReceivablePayment editableReceivablePayment, int paymentInternalId, string paymentId, int userInternalId, CustomerActivity activity, Trip trip)
        {
            // Turns the enum status into the identifier string stored in RP_Status.
            ReceivablePaymentStatusConverter receivablePaymentStatusConverter = new ReceivablePaymentStatusConverter();

            // RP_TID is the same internal id that ReceivablePaymentItemRepository uses to tie item
            // rows to this payment.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                    InsertPaymentStatement,
                    true,
                    new DbIntParameter("@rpTid", paymentInternalId),
                    new DbStringParameter("@rpId", paymentId, true),
                    new DbDateTimeParameter("@rpDate", CurrentDateTime.Instance.Get()),
                    new DbDecimalParameter("@rpSum", editableReceivablePayment.Sum),
                    new DbStringParameter("@rpStatus", receivablePaymentStatusConverter.GetDbIdentifier(ReceivablePaymentStatus.Created), true),
                    new DbBoolParamter("@rpPrinted", false),
                    new DbIntParameter("@customerId", editableReceivablePayment.Customer.CustomerInternalId),
                    new DbIntParameter("@userId", userInternalId),
                    new DbIntParameter("@tripId", trip?.TripInternalId),
                    new DbIntParameter("activityId", activity?.GetActivityInternalId()));
        }

    }
}
