/*
 * Writes cash register movements to CashRegisterItem and keeps the owning CashRegister row in
 * step. Each insert, whether a new movement or the reversal of a canceled one, is followed by
 * UpdateCashDesk. UpdateCashDesk adds the signed sum to the desk's balance and advances its next
 * item id, both on the in-memory CashDesk and in the database. That CashDesk object is shared
 * state: its NextCriId is read as the key of every new row.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.ReceivablePayments.Repository
{
    internal class CashDeskRepository
    {
        /// <summary>
        /// Status written for movements on desks whose type is not Cash; Cash desks get
        /// CashStatusValue, which is null.
        /// </summary>
        private const string ChequeStatusValue = "OPEN";
        private const string CashStatusValue = null;
        private const string InsertCashMovementStatement = @"
         insert into CashRegisterItem(
         CR_ID, 
         CRI_ID, 
         CRI_Date, 
         CRI_Sum, 
         CRI_Status,
         CRI_TReserved, 
         CRI_LReserved, 
         CRI_NReserved, 
         CRI_Desc,  
         RP_TID, 
         TRIP_ID,
         CRI_Note)
         values (
         @crId,
         @criId,
         @criDate,
         @criSum,
         @criStatus,
         @criTreserved,
         @criLreserved,
         @criNreserved,
         @criDesc,
         @receivablePaymentId,
         @tripId,
         @criNote)";

        /// <summary>
        /// Fills the document details of an existing row only; it inserts nothing and leaves the
        /// desk balance alone.
        /// </summary>
        private const string UpdateChequeCashMovementStatement = @"
         update CashRegisterItem
            set CRI_DocumentNumber = @documentNumber,
                CRI_DocumentDate = @documentDate,
                CRI_EmittingEntity = @emittingEntity,
                CRI_DocumentPhoto_StorageFileName = @photoName
          where CR_ID = @crId
            and CRI_ID = @criId";

        /// <summary>
        /// Writes back the balance and next item id that UpdateCashDesk has just computed.
        /// </summary>
        private const string UpdateCashDeskStatement = @"
         update CashRegister 
         set CR_CashBal = @crCashBal,
             CR_NextCRIID = @crNextCriId
         where CR_ID = @crId";

        internal void InsertCashMovement(EditableCashMovement editableCashMovement, int? paymentInternalId, Trip trip)
        {
            // The sum is stored signed: a CashOut of 30 is written as -30, and any other direction
            // keeps the sum as given, so the desk balance is a plain running total.
            var sum = editableCashMovement.Sum;
            if (editableCashMovement.CashFlowDirection == CashFlowDirection.CashOut)
                sum = -1 * sum;

            // The new row's key is the desk's current NextCriId, copied onto the movement so
            // UpdateChequeCashMovement can find the row later; UpdateCashDesk increments it only
            // after the insert. Example: with NextCriId 7 and balance 100, a CashOut of 30 gives
            // row 7 with -30, then balance 70 and NextCriId 8.
            editableCashMovement.CashMovementInternalId = editableCashMovement.CashDesk.NextCriId;

            var status = editableCashMovement.CashDesk.Type == CashDeskType.Cash
                ? CashStatusValue
                : ChequeStatusValue;

            // The date comes from CurrentDateTime, not from the movement; a null paymentInternalId
            // or trip leaves that link empty.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertCashMovementStatement, true,
                new DbIntParameter("@crId", editableCashMovement.CashDesk.CashDeskInternalId),
                new DbIntParameter("@criId", editableCashMovement.CashMovementInternalId),
                new DbDateTimeParameter("@criDate", CurrentDateTime.Instance.Get()),
                new DbDecimalParameter("@criSum", sum),
                new DbStringParameter("@criStatus", status, true),
                new DbStringParameter("@criTreserved", editableCashMovement.TextField, true),
                new DbIntParameter("@criLreserved", editableCashMovement.IntegerField),
                new DbDecimalParameter("@criNreserved", editableCashMovement.DecimalField),
                new DbStringParameter("@criDesc", editableCashMovement.Description, true),
                new DbIntParameter("@receivablePaymentId", paymentInternalId),
                new DbIntParameter("@tripId", trip?.TripInternalId),
                new DbStringParameter("@criNote", editableCashMovement.Note, true));

            UpdateCashDesk(editableCashMovement.CashDesk, sum);
        }

        internal void InsertCancelCashMovement(HistoricalCashMovement historicalCashMovement, HistoricalReceivablePayment historicalPayment, Trip trip)
        {
            var sum = historicalCashMovement.Sum;
            // The stored sum is negated whatever its sign, so the cancel row undoes the original:
            // -30 becomes +30 and the balance rises by 30.
            sum = -1 * sum;

            var status = historicalCashMovement.CashDesk.Type == CashDeskType.Cash
                ? CashStatusValue
                : ChequeStatusValue;

            // The key is read straight from NextCriId and not stored on the movement, and the row
            // is dated with the payment's CanceledDate.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertCashMovementStatement, true,
                new DbIntParameter("@crId", historicalCashMovement.CashDesk.CashDeskInternalId),
                new DbIntParameter("@criId", historicalCashMovement.CashDesk.NextCriId),
                new DbDateTimeParameter("@criDate", historicalPayment.CanceledDate),
                new DbDecimalParameter("@criSum", sum),
                new DbStringParameter("@criStatus", status, true),
                new DbStringParameter("@criTreserved", historicalCashMovement.TextField, true),
                new DbIntParameter("@criLreserved", historicalCashMovement.IntegerField),
                new DbDecimalParameter("@criNreserved", historicalCashMovement.DecimalField),
                new DbStringParameter("@criDesc", historicalCashMovement.Description, true),
                new DbIntParameter("@receivablePaymentId", historicalPayment.PaymentInternalId),
                new DbIntParameter("@tripId", trip?.TripInternalId),
                new DbStringParameter("@criNote", historicalCashMovement.Note, true));

            UpdateCashDesk(historicalCashMovement.CashDesk, sum);
        }

        internal void UpdateChequeCashMovement(EditableCashMovementOfTypeDocument editableCashMovement)
        {
            // DocumentDate is cut to its date part. The row is found by desk id and
            // CashMovementInternalId, so for a new movement this must run after InsertCashMovement
            // has set that id.
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateChequeCashMovementStatement, true,
                new DbStringParameter("@documentNumber", editableCashMovement.DocumentNumber, true),
                new DbDateParameter("@documentDate", editableCashMovement.DocumentDate?.Date),
                new DbStringParameter("@emittingEntity", editableCashMovement.EmittingEntity, true),
                new DbStringParameter("@photoName", editableCashMovement.DocumentPhotoName, true),
                new DbIntParameter("@crId", editableCashMovement.CashDesk.CashDeskInternalId),
                new DbIntParameter("@criId", editableCashMovement.CashMovementInternalId));
        }

        private void UpdateCashDesk(CashDesk cashDesk, decimal insertSum)
        {
            // The in-memory desk changes first and is then written as absolute values, so the
            // stored row takes whatever this object holds.
            cashDesk.CashBalance = cashDesk.CashBalance + insertSum;
            cashDesk.NextCriId = cashDesk.NextCriId + 1;

            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCashDeskStatement, true,
                new DbDecimalParameter("@crCashBal", cashDesk.CashBalance),
                new DbIntParameter("@crNextCriId", cashDesk.NextCriId),
                new DbIntParameter("@crId", cashDesk.CashDeskInternalId));
        }
    }
}
