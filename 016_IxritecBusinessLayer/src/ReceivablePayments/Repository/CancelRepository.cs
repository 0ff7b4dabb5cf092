/*
 * Checks whether a receivable payment may be canceled, and carries out the cancellation. CanCancel
 * gathers every failed check into one ReceivablePaymentCancelValidation rather than stopping at
 * the first one; the exception is a payment not in Created status, which is rejected at once
 * without any query. Cancel runs none of those checks itself. Inside one transaction call it
 * assigns a cancellation number, marks the payment canceled and writes it, records a reversing
 * cash movement for each original one, and reverses each payment item on its open item. Status
 * codes go through ReceivablePaymentStatusConverter in both directions.
 */
using System;
using System.Data;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.ReceivablePayments.Repository
{
    internal class CancelRepository
    {
        private const string CancelUpdatePaymentStatement = @"
         update ReceivablePayment
            set RP_StornoDate = @stornoDate,
                RP_StornoID = @stornoID,
                RP_Status = @status
          where RP_TID = @rpTid";

        /// <summary>
        /// Returns one row for the payment. CountReceivablesIsOk is false when some item points to
        /// a receivable that does not exist, because the left join leaves that column null and
        /// COUNT skips nulls. UserIsOk compares the payment's owner with the given user.
        /// CountUsedCredit counts this payment's positive items whose receivable is a credit with a
        /// nonzero paid sum that also appears as a negative item in a payment in the given status.
        /// </summary>
        private const string CanCancelPaymentStatement = @"
         select (COUNT(ReceivablePaymentItemSum.RCV_ID) = COUNT(ReceivablesSum.RCV_ID)) as CountReceivablesIsOk,
                (ReceivablePayment.USR_ID = @userId) as UserIsOk, 
                (select count(ReceivablePaymentItemX.RP_TID) 
                   from ReceivablePaymentItem as ReceivablePaymentItemX   
                  where ReceivablePaymentItemX.RP_TID = ReceivablePayment.RP_TID 
                    and ReceivablePaymentItemX.RPI_Sum > 0 
                    and exists (select distinct ReceivablesX.RCV_ID 
                                  from Receivables as ReceivablesX
                                    join ReceivablePaymentItem as ReceivablePaymentItemY 
                                      on ReceivablesX.RCV_ID = ReceivablePaymentItemY.RCV_ID 
                                     and ReceivablePaymentItemY.RPI_Sum < 0 
                                    join ReceivablePayment as ReceivablePaymentX 
                                      on ReceivablePaymentItemY.RP_TID = ReceivablePaymentX.RP_TID 
                                     and ReceivablePaymentX.RP_Status = @status 
                                 where ReceivablesX.RCV_Sum < 0 
                                   and ReceivablesX.RCV_SumP != 0 
                                   and ReceivablesX.RCV_ID = ReceivablePaymentItemX.RCV_ID)  
                 ) as CountUsedCredit 
           from ReceivablePayment 
             join ReceivablePaymentItem as ReceivablePaymentItemSum 
               on ReceivablePayment.RP_TID = ReceivablePaymentItemSum.RP_TID 
             left outer join Receivables as ReceivablesSum 
               on ReceivablePaymentItemSum.RCV_ID = ReceivablesSum.RCV_ID 
          where ReceivablePayment.RP_TID = @rpTid  
            group by ReceivablePayment.RP_TID";

        /// <summary>
        /// Reads only the most recent register entry for the desk and document, and returns true
        /// when that entry's sum is negative.
        /// </summary>
        private const string NotEnoughInCashDeskForDocumentStatement = @"
         select (CashRegisterItem.CRI_Sum < 0) as NotEnoughInCashDeskForDocument
           from CashRegisterItem 
          where CashRegisterItem.CR_ID = @crId
            and CashRegisterItem.CRI_DocumentNumber = @documentNumber
            order by CashRegisterItem.CRI_Date desc limit 1";

        private readonly CashDeskRepository _cashDeskRepository;
        private readonly ReceivablePaymentItemRepository _paymentItemRepository;
        private readonly ReceivablePaymentStatusConverter _receivablePaymentStatusConverter;
        private readonly TripPresenter _tripPresenter;

        internal CancelRepository()
        {
            _cashDeskRepository = new CashDeskRepository();
            _paymentItemRepository = new ReceivablePaymentItemRepository();
            _receivablePaymentStatusConverter = new ReceivablePaymentStatusConverter();
            _tripPresenter = new TripPresenter();
        }

        internal ReceivablePaymentCancelValidation CanCancel(HistoricalReceivablePayment historicalPayment, Users.User user)
        {
            var validation = new ReceivablePaymentCancelValidation();

            // Any other status ends the check here, so the returned validation holds only this one
            // failure.
            if (historicalPayment.Status != ReceivablePaymentStatus.Created)
            {
                validation.AddFailedValidation(new ReceivablePaymentCancelValidationResult(Infrastructure.ValidationResultType.Error, ReceivablePaymentCancelValidationFailure.NotCreated));
                return validation;
            }

            //Provera suma svih itema uplate u odnosu na sumu uplate
            decimal sumByItems = default(decimal);

            var items = new HistoricalReceivablePaymentItemCollection(historicalPayment);
            items.LoadItems();
            sumByItems +=  items.Sum(historicalPaymentItem => historicalPaymentItem.Sum);

            // The comparison is exact on decimals, so a difference of 0.01 fails it. With no items
            // the total stays zero, so such a payment fails unless its own sum is zero.
            if (sumByItems.CompareTo(historicalPayment.Sum) != 0)
            {
                validation.AddFailedValidation(new ReceivablePaymentCancelValidationResult(Infrastructure.ValidationResultType.Error, ReceivablePaymentCancelValidationFailure.PaymentItemSumNotEqualPaymentSum));
            }

            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(CanCancelPaymentStatement, true,
                new DbIntParameter("@userId", user.UserInternalId),
                new DbStringParameter("@status", _receivablePaymentStatusConverter.GetDbIdentifier(ReceivablePaymentStatus.Created)),
                new DbIntParameter("@rpTid", historicalPayment.PaymentInternalId)))
            {
                //Provera da li je broj neplacenih stavki uplate u odnosu na broj racuna za tu uplatu
                if (!row.GetBoolValue("CountReceivablesIsOk").Value)
                {
                    validation.AddFailedValidation(new ReceivablePaymentCancelValidationResult(Infrastructure.ValidationResultType.Error, ReceivablePaymentCancelValidationFailure.ReceivablePaymentItemCountNotEqualReceivablesCount));
                }

                //Provera da li uplata pripada korisniku
                if (!row.GetBoolValue("UserIsOk").Value)
                {
                    validation.AddFailedValidation(new ReceivablePaymentCancelValidationResult(Infrastructure.ValidationResultType.Error, ReceivablePaymentCancelValidationFailure.NotBelongingToCurrentUser));
                }

                //Provera da li je kredit/storno vec koriscen
                int? countUsedCredit = row.GetIntValue("CountUsedCredit");

                // A null count also differs from 0, so a missing value is handled as credit that
                // has already been used.
                if (countUsedCredit != 0)
                {
                    validation.AddFailedValidation(new ReceivablePaymentCancelValidationResult(Infrastructure.ValidationResultType.Error, ReceivablePaymentCancelValidationFailure.CreditHasAlreadyBeenUsed));
                }
            }

            //Provera da li je dozvoljeno stornirati uplatu na osnovu datuma
            PaymentCancellationOption paymentCancellationOption = user.Configuration.PaymentCancellation;

            // The option value is taken as the number of days allowed; Disabled always fails the date
            // check.
            if (paymentCancellationOption != PaymentCancellationOption.Disabled)
            {
                int days = (int)paymentCancellationOption;

                // Both sides are the last millisecond of a day: today's, and that of day days-1
                // counted from the payment date. With days = 3 and payment on day D, the limit is
                // the end of D+2, so canceling on D+2 passes and on D+3 fails. With days = 1, only
                // same-day cancellation passes.
                DateTime currentDateTime = CurrentDateTime.Instance.Get().Date.AddDays(1).AddMilliseconds(-1);
                DateTime paymentDatePlusCancelationDays = historicalPayment.PaymentDate.Date.AddDays(days).AddMilliseconds(-1);

                if (paymentDatePlusCancelationDays < currentDateTime)
                {
                    validation.AddFailedValidation(new ReceivablePaymentCancelValidationResult(Infrastructure.ValidationResultType.Error, ReceivablePaymentCancelValidationFailure.ExceededDateToCancellation));
                }
            }
            else
            {
                validation.AddFailedValidation(new ReceivablePaymentCancelValidationResult(Infrastructure.ValidationResultType.Error, ReceivablePaymentCancelValidationFailure.ExceededDateToCancellation));
            }

            //Provera da li postoji dovoljna novcana protiv vrednost za ponistavanje uplate
            HistoricalCashMovementCollection cashMovements = new HistoricalCashMovementCollection(historicalPayment);
            cashMovements.LoadItems();

            bool notEnoughInCashDesk = false;

            // A desk is taken once per movement, so a desk with several movements is checked
            // several times against the same total. The check fails when a desk's balance is below
            // the total of this payment's movements on it, for example a balance of 100 against
            // movements of 60 and 50.
            foreach (CashDesk cashDesk in cashMovements.Select(x => x.CashDesk).ToList())
            {
                decimal cashMovementsCashDeskSum = cashMovements.Where(x => x.CashDesk.CashDeskInternalId.Equals(cashDesk.CashDeskInternalId)).Sum(x => x.Sum);

                if (cashDesk.CashBalance < cashMovementsCashDeskSum)
                {
                    notEnoughInCashDesk = true;

                    break;
                }
            }

            // The per-document check runs only when every desk balance suffices, and it stops at
            // the first document whose latest register entry is negative. NotEnoughInCashDesk is
            // added once, whichever check set the flag.
            if (!notEnoughInCashDesk)
            {
                foreach (HistoricalCashMovement cashMovement in cashMovements)
                {
                    if (cashMovement.CashDesk.Type.Equals(CashDeskType.Document))
                    {
                        // A movement on a Document-type desk is read as a document movement to get
                        // its number; a null or empty number skips the database lookup.
                        HistoricalCashMovementOfTypeDocument cashMovementForDocument = (HistoricalCashMovementOfTypeDocument)cashMovement;

                        if (cashMovementForDocument.DocumentNumber != null && cashMovementForDocument.DocumentNumber != string.Empty)
                        {
                            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(NotEnoughInCashDeskForDocumentStatement, true,
                                new DbIntParameter("crId", cashMovement.CashDesk.CashDeskInternalId),
                                new DbStringParameter("documentNumber", cashMovementForDocument.DocumentNumber)))
                            {
                                if (row.GetBoolValue("NotEnoughInCashDeskForDocument").Value)
                                {
                                    notEnoughInCashDesk = true;

                                    // This break leaves the foreach over movements, not only the
                                    // using block.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (notEnoughInCashDesk)
            {
                validation.AddFailedValidation(new ReceivablePaymentCancelValidationResult(Infrastructure.ValidationResultType.Error, ReceivablePaymentCancelValidationFailure.NotEnoughInCashDesk));
            }

            return validation;
        }

        internal void Cancel(HistoricalReceivablePayment historicalPayment, Users.User user)
        {
            // Everything below runs in one ExecuteWithinTransaction call, so the payment update,
            // the reversing movements and the open item changes are grouped in one transaction.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                DatabaseIdGenerator databaseIdGenerator = new DatabaseIdGenerator(user.Device);

                string cancelPaymentId;

                // The cancellation number comes from the payment number sequence when the
                // configured range is Original, and from the separate storno sequence otherwise.
                // It is generated for the user's device.
                if (Configurations.Configuration.ReceivablePaymentCancellationRange == Configurations.CancellationRange.Original)
                {
                    cancelPaymentId = databaseIdGenerator.GenerateTabIdWithPrefix(DatabaseTable.ReceivablePaymentId);
                }
                else
                {
                    cancelPaymentId = databaseIdGenerator.GenerateTabIdWithPrefix(DatabaseTable.ReceivablePaymentStornoId);
                }

                // These fields must be set before UpdateReceivablePayment, which reads the cancel
                // date and status from the payment object rather than from its own parameters.
                historicalPayment.CanceledDate = CurrentDateTime.Instance.Get();
                historicalPayment.Status = ReceivablePaymentStatus.Canceled;
                historicalPayment.CancelationNumber = cancelPaymentId;

                UpdateReceivablePayment(historicalPayment, cancelPaymentId);

                HistoricalCashMovementCollection cashMovements = new HistoricalCashMovementCollection(historicalPayment);
                cashMovements.LoadItems();

                // One reversing movement is inserted per original movement, each tagged with the
                // user's currently running trip, which is looked up again on every pass.
                foreach (HistoricalCashMovement cashMovement in cashMovements)
                {
                    _cashDeskRepository.InsertCancelCashMovement(cashMovement, historicalPayment, _tripPresenter.GetActualRunningTrip(user));
                }

                HistoricalReceivablePaymentItemCollection items = new HistoricalReceivablePaymentItemCollection(historicalPayment);
                items.LoadItems();

                foreach (HistoricalReceivablePaymentItem item in items)
                {
                    // The paid sum is lowered in memory, and the stored open item is updated with
                    // the negated item sum. For an item of 40 on an open item with 100 paid,
                    // SumPaid becomes 60 and UpdateOpenItem receives -40.
                    item.OpenItem.SumPaid = Decimal.Subtract(item.OpenItem.SumPaid, item.Sum);

                    decimal itemSum = item.Sum;
                    itemSum = Decimal.MinusOne * itemSum;

                    _paymentItemRepository.UpdateOpenItem(item.OpenItem.OpenItemInternalId, itemSum);
                }
            });
        }

        /// <summary>
        /// Writes the cancellation date, number and status code to the payment row matched by its
        /// internal id. The code is converted from the object's current Status, which Cancel has
        /// just set to Canceled.
        /// </summary>
        private void UpdateReceivablePayment(HistoricalReceivablePayment historicalPayment, string cancelPaymentId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(CancelUpdatePaymentStatement, true,
                new DbDateTimeParameter("@stornoDate", historicalPayment.CanceledDate),
                new DbStringParameter("@stornoID", cancelPaymentId),
                new DbStringParameter("@status", _receivablePaymentStatusConverter.GetDbIdentifier(historicalPayment.Status)),
                new DbIntParameter("@rpTid", historicalPayment.PaymentInternalId));
        }
    }
}
