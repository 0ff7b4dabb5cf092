/*
 * Records how a payment is spread over receivables. Each item row ties a payment (RP_TID) to a
 * receivable (RCV_ID) with an amount. Every statement runs on the shared
 * DatabaseContext.Current.Database. InsertReceivablePaymentItem writes an item and then passes the
 * same signed amount to UpdateOpenItem. InsertCredit creates a new receivable for a leftover
 * balance and links it without touching its paid sum. FillPaymentItem reads a stored amount back.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;

namespace Ixritec.BusinessLayer.ReceivablePayments.Repository
{
    class ReceivablePaymentItemRepository
    {
        private const string PaymentItemStatement = @"
         select ReceivablePaymentItem.RPI_Sum as Sum
         from ReceivablePaymentItem
         where ReceivablePaymentItem.RP_TID = @rpTid
           and ReceivablePaymentItem.RCV_ID = @rcvId";

        private const string InsertReceivablePaymentItemStatement = @"
         insert into ReceivablePaymentItem(
         RP_TID, 
         RCV_ID, 
         RPI_Sum)
         values (
         @rpTid,
         @rcvId,
         @rpiSum)";

        private const string UpdateOpenItemsStatement = @"
         update Receivables 
         set RCV_SumP = RCV_SumP + @rcvSumP,
             RCV_Paid = @rcvPaid
         where RCV_ID = @rcvId";

        private const string InsertCreditStatement = @"
         insert into Receivables(
         RCV_ID, 
         RCV_Sum, 
         RCV_SumP, 
         RCV_Issued, 
         RCV_Due, 
         RCV_Flags, 
         RCV_CusID)
         values (
         @rcvId,
         @rcvSum,
         @rcvSumP,
         @rcvIssued,
         @rcvDue,
         @rcvFlags,
         @rcvCustomerId)";

        /// <summary>
        /// Copies the stored amount for this payment and receivable pair into the item. Only the
        /// first row is read. A missing row throws RecordNotFoundException, and a null amount
        /// becomes 0.
        /// </summary>
        internal void FillPaymentItem(IReceivablePaymentItem receivablePaymentItem, int paymentInternalId, int openItemInternalId)
        {
            // zugehörigen Eintrag in ReceivablePaymentItem holen
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                   PaymentItemStatement,
                   true,
                   new DbIntParameter("@rpTid", paymentInternalId),
                   new DbIntParameter("@rcvId", openItemInternalId)))
            {
                if (row == null)
                {
                    throw new RecordNotFoundException();
                }

                // Summe für ReceivablePaymentItem holen
                receivablePaymentItem.Sum = row.GetDecimalValue("Sum").GetValueOrDefault();
            }
        }

        /// <summary>
        /// Writes one item row and applies its amount to the linked receivable, using the same
        /// signed value for both.
        /// </summary>
        internal void InsertReceivablePaymentItem(EditableReceivablePaymentItem editableReceivablePaymentItem, int paymentInternalId)
        {
            decimal paymentItemSum = editableReceivablePaymentItem.Sum;

            // A zero amount is skipped, so neither an item row nor a receivable update is written
            // for it.
            if (paymentItemSum != 0)
            {
                //das Vorzeichen muss auch hier umgedreht werden, wenn
                // es sich um eine Gutschrift handelt.
                if (editableReceivablePaymentItem.OpenItem.Type == OpenItemType.Credit)
                {
                    // Example: a credit item of 50 is stored as -50, and the credit's RCV_SumP
                    // also goes down by 50.
                    paymentItemSum = -1 * paymentItemSum;
                }

                DatabaseContext.Current.Database.ExecuteNonQuery(
                    InsertReceivablePaymentItemStatement,
                    true,
                    new DbIntParameter("@rpTid", paymentInternalId),
                    new DbIntParameter("@rcvId", editableReceivablePaymentItem.OpenItem.OpenItemInternalId),
                    new DbDecimalParameter("@rpiSum", paymentItemSum));

                // Runs after the sign flip, so the receivable update and the item row carry the
                // same amount.
                UpdateOpenItem(editableReceivablePaymentItem.OpenItem.OpenItemInternalId, paymentItemSum);
            }
        }

        /// <summary>
        /// Adds the amount to the running RCV_SumP instead of replacing it, so two calls count
        /// twice. RCV_Paid is set to the current time on every call, whatever balance remains.
        /// </summary>
        internal void UpdateOpenItem(int openItemInternalId, decimal paymentItemSum)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateOpenItemsStatement,
                true,
                new DbDecimalParameter("@rcvSumP", paymentItemSum),
                new DbDateTimeParameter("@rcvPaid", CurrentDateTime.Instance.Get()),
                new DbIntParameter("@rcvId", openItemInternalId));
        }


        /// <summary>
        /// Books a leftover balance as a new receivable for the customer, issued and due today,
        /// with nothing paid and flags 0. The receivable holds the negated balance while the
        /// linking item keeps its sign: a balance of 30 gives RCV_Sum -30 and an item sum of 30.
        /// </summary>
        internal void InsertCredit(EditableReceivablePayment editableReceivablePayment, DatabaseIdGenerator databaseIdGenerator, int paymentInternalId, decimal currentBalance)
        {
            int receivableId = databaseIdGenerator.GenerateTabId(DatabaseTable.Receivables);

            DatabaseContext.Current.Database.ExecuteNonQuery(
                        InsertCreditStatement,
                        true,
                        new DbIntParameter("@rcvId", receivableId),
                        new DbDecimalParameter("@rcvSum", -1 * currentBalance),
                        new DbDecimalParameter("@rcvSumP", 0),
                        new DbDateParameter("@rcvIssued", CurrentDateTime.Instance.Get().Date),
                        new DbDateParameter("@rcvDue", CurrentDateTime.Instance.Get().Date),
                        new DbIntParameter("@rcvFlags", 0),
                        new DbIntParameter("@rcvCustomerId", editableReceivablePayment.Customer.CustomerInternalId));

            // UpdateOpenItem is not called here, so the new receivable's RCV_SumP stays 0.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                InsertReceivablePaymentItemStatement,
                true,
                new DbIntParameter("@rpTid", paymentInternalId),
                new DbIntParameter("@rcvId", receivableId),
                new DbDecimalParameter("@rpiSum", currentBalance));
        }

    }
}
