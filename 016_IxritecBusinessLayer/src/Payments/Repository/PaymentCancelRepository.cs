/*
 * Decides whether a historical payment may be cancelled and carries out the cancellation.
 * CanCancel queries the database only for payments without a cancel date. Cancel does not call
 * CanCancel itself. It deletes the budget spending, stamps the cancel date and activity on the
 * payment row, and clears the paid mark on every booking sheet order row the payment covered, all
 * inside one transaction call. The in-memory cancel date is set only after that call returns.
 */
namespace Ixritec.BusinessLayer.Payments.Repository
{
    using System;
    using System.Linq;
    using Budgets.Repository;
    using Infrastructure;
    using Infrastructure.Database;
    using Infrastructure.Database.DbWrappers;

    internal class PaymentCancelRepository
    {
        // "1" "1" is here only for a little bit performance better implementation
        private const string SelectWasCreatePaymentAfterLastSyncStatement = @"
         SELECT 1
         from Payment
            left outer join EditablePayments
              on EditablePayments.PMT_ID = Payment.PMT_ID
            left outer join ApprovalItem
              on ApprovalItem.PMT_ID = Payment.PMT_ID 
             and ApprovalItem.AI_ApprovalStatus = @paymentStatus
         WHERE Payment.PMT_ID = @paymentInternalId
           and (   ApprovalItem.PMT_ID is not null
                or EditablePayments.PMT_ID is not null)";

        private const string CancelUpdatePaymentStatement = @"   
         update Payment set 
            PMT_DateCancelled = @cancelDate,
            APP_ID = @activityId
         where Payment.PMT_ID = @paymentInternalId";

        private const string UpdatePaitBookingSheetOrderRowStatement = @"   
         update BookingSheetOrderRow set 
            BSOR_Paid = null
         where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
           and BookingSheetOrderRow.BSPG_ID = @productGroupId
           and BookingSheetOrderRow.PRD_ID = @productId";

        internal bool CanCancel(HistoricalPayment historicalPayment)
        {
            var canCancelPayment = false;

            // An already cancelled payment returns false without querying.
            if (!historicalPayment.CanceledDate.HasValue)
            {
                // The status parameter is Rejected, so an approval item counts only in that
                // status.
                var approvalPaymentStatusToDbValueConverter = new ApprovalPaymentStatusToDbValueConverter();
                using (var reader = DatabaseContext.Current.Database.ExecuteQuery(
                    SelectWasCreatePaymentAfterLastSyncStatement, 
                    true,
                    new DbStringParameter("paymentStatus", approvalPaymentStatusToDbValueConverter.Convert(ApprovalPaymentStatus.Rejected), true),
                    new DbIntParameter("paymentInternalId", historicalPayment.PaymentInternalId)))
                {
                    // Any row means one of the two joins matched; the using block disposes the
                    // reader.
                    canCancelPayment = reader.Any();
                }
            }

            return canCancelPayment;
        }

        internal void Cancel(HistoricalPayment historicalPayment, Activities.CustomerActivity activity)
        {
            // The time is read once, so the payment row and the in-memory object receive the same
            // cancel date.
            var date = CurrentDateTime.Instance.Get();

            // Spending deletion, the payment update and the booking sheet updates are grouped in
            // one transaction call; a null activity sends a null activity id.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // Delete BudgetSpending
                var budgetSpendingRepository = new BudgetSpendingRepository();
                budgetSpendingRepository.DeleteBudgetSpending(historicalPayment);

                // Cancel Payment
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    CancelUpdatePaymentStatement,
                    true,
                    new DbDateTimeParameter("cancelDate", date),
                    new DbIntParameter("activityId", activity?.GetActivityInternalId()),
                    new DbIntParameter("paymentInternalId", historicalPayment.PaymentInternalId));

                // Delete link from booking sheet
                var paymentItemCollection = new HistoricalPaymentItemCollection(historicalPayment);
                // Items are loaded from the database here so that the booking sheet rows linked to
                // this payment can be found.
                paymentItemCollection.LoadItems();

                // Only booking sheet items touch BookingSheetOrderRow; the foreach casts each
                // filtered item to HistoricalPaymentBookingSheetItem.
                var bookingSheetItems = paymentItemCollection.Where(x => x.Type == PaymentItemType.BookingSheet);

                foreach (HistoricalPaymentBookingSheetItem paymentItem in bookingSheetItems)
                {
                    // The row is matched by order, product group and product id, and BSOR_Paid is
                    // set back to null.
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        UpdatePaitBookingSheetOrderRowStatement,
                        true,
                        new DbIntParameter("bookingSheetOrderId", paymentItem.BookingSheetOrder.BookingSheetOrderInternalId),
                        new DbIntParameter("productGroupId", paymentItem.BookingSheetOrderProduct.BookingSheetProductGroupInternalId),
                        new DbIntParameter("productId", paymentItem.BookingSheetOrderProduct.ProductInternalId));
                }
            });

            // Reached only when the transaction call returns without throwing, so an exception
            // leaves the object's cancel date unchanged.
            historicalPayment.CanceledDate = date;
        }
    }
}
