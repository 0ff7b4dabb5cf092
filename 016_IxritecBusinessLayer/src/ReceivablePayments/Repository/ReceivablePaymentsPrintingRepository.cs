/*
 * Copies one receivable payment and the records tied to it into seven printing tables, so a
 * printout can be built from them. Save runs inside one ExecuteWithinTransaction call. It first
 * empties every printing table, then runs one insert-select per table, each keyed by the payment's
 * internal id. Several of the selects turn one-letter database codes or amount signs into readable
 * labels, which are passed in from the string constants. The deletes have no filter, so after Save
 * the printing tables hold only the rows of the payment saved last.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments.Repository
{
    using Ixritec.BusinessLayer.Infrastructure.Database;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Codelists;

    /// <summary>
    /// Builds the printing snapshot for a receivable payment. It keeps no instance state; every
    /// call goes through DatabaseContext.Current.Database.
    /// </summary>
    internal class ReceivablePaymentsPrintingRepository
    {
        /// <summary>
        /// Labels written to the "Payment type" column of the cash registers copy, selected by the
        /// CR_Pay code: 'M' gives Cash, 'H' gives Check and 'C' gives Credit.
        /// </summary>
        private const string CashPaymentType = "Cash";
        private const string CheckPaymentType = "Check";
        private const string CreditPaymentType = "Credit";

        /// <summary>
        /// Labels written to the "Payment status" column, selected by RP_Status: 'C' gives Created
        /// and 'S' gives Cancelled.
        /// </summary>
        private const string ReceivablePaymentStatusCreated = "Created";
        private const string ReceivablePaymentStatusCancelled = "Cancelled";

        /// <summary>
        /// Labels written to "Receivable internal type", selected by the sign of RCV_Sum in the
        /// receivables copy.
        /// </summary>
        private const string ReceivablesCreditItem = "Credit item";
        private const string ReceivablesReceivableItem = "Receivable item";

        /// <summary>
        /// Copies the payment header row. An insert-select fills the target columns by position, so
        /// the select list must stay in the same order as the column list; the aliases do not drive
        /// the mapping. Status 'C' yields Created with null storno number and date, and 'S' yields
        /// Cancelled with RP_StornoID and RP_StornoDate. Any other code falls through every CASE,
        /// so status, storno number and storno date are all null. If no row has the given RP_TID,
        /// nothing is inserted.
        /// </summary>
        private const string InsertPrintingHistoricalReceivablePaymentsStatement = @"
         insert into PrintingReceivablePaymentsView(
           ""Receivable payment internal id"",
           ""Receivable payment sequence number"",
           ""Payment realized date and time"",
           ""Total amount for whole payment"",
           ""Payment status"",
           ""Storno number"",
           ""Payment storned date and time"",
           ""Payment was printed"",
           ""Customer internal id"",
           ""User internal id"",
           ""Trip internal id"")
        select
               ReceivablePayment.RP_TID as ""Receivable payment internal id"", 
               ReceivablePayment.RP_ID as ""Receivable payment sequence number"", 
               ReceivablePayment.RP_Date as ""Payment realized date and time"", 
               ReceivablePayment.RP_Sum as ""Total amount for whole payment"", 
               case ReceivablePayment.RP_Status 
                   when 'C' then @statusCreated
                   when 'S' then @statusCancelled
               end as ""Payment status"",
               case ReceivablePayment.RP_Status 
                   when 'C' then null
                   when 'S' then ReceivablePayment.RP_StornoID 
               end as ""Storno number"",
               case ReceivablePayment.RP_Status 
                   when 'C' then null
                   when 'S' then ReceivablePayment.RP_StornoDate
               end as ""Payment stornoed date and time"",
               ReceivablePayment.RP_Printed as ""Payment was printed"",
               ReceivablePayment.CUS_ID as ""Customer internal id"",
               ReceivablePayment.USR_ID as ""User internal id"",
               ReceivablePayment.TRIP_ID as ""Trip internal id""
          from ReceivablePayment as ReceivablePayment
         where ReceivablePayment.RP_TID = @receivablePaymentInternalId;";

        /// <summary>
        /// Copies the payment's item rows. The join to ReceivablePayment only filters: items are
        /// copied only when their header row with the same RP_TID exists.
        /// </summary>
        private const string InsertPrintingHistoricalReceivablePaymentItemsStatement = @"
         insert into PrintingReceivablePaymentItemsView(
           ""Receivable payment internal id"",
           ""Receivable internal id"",
           ""Total amount for item"")
       select  
              ReceivablePaymentItem.RP_TID as ""Receivable payment internal id"",
              ReceivablePaymentItem.RCV_ID as ""Receivable internal id"",
              ReceivablePaymentItem.RPI_Sum as ""Total amount for item""
         from ReceivablePayment as ReceivablePayment
         join ReceivablePaymentItem as ReceivablePaymentItem
           on ReceivablePayment.RP_TID = ReceivablePaymentItem.RP_TID
        where ReceivablePayment.RP_TID = @receivablePaymentInternalId";

        /// <summary>
        /// Copies each receivable referenced by the payment's items, one output row per item row. A
        /// receivable named by two items is therefore copied twice. A negative RCV_Sum, for example
        /// -25.00, is labelled Credit item. Zero, positive or null sums go to the ELSE branch and
        /// are labelled Receivable item, because a null comparison is not true. The six codelist
        /// joins are left outer, so a receivable with no matching codelist entry is still copied,
        /// with a null label.
        /// </summary>
        private const string InsertPrintingHistoricalReceivablesStatement = @"
         insert into PrintingReceivablesView(
           ""Receivable internal id"",
           ""Receivable id"",
           ""Overall sum claimed"",
           ""Overall sum paid"",
           ""Receivable internal type"",
           ""Issue date"",
           ""Due date"",
           ""Date and time paid"",
           ""Order number"",
           ""Order delivery date"",
           ""Order bill date"",
           ""Order creators name"",
           ""Receivable flags"",
           ""Receivable reserved text"",
           ""Receivable reserved number"",
           ""Receivable reserved decimal number"",
           ""Receivable codelist 1"",
           ""Receivable codelist 1 internal id"",
           ""Receivable codelist 2"",
           ""Receivable codelist 2 internal id"",
           ""Receivable codelist 3"",
           ""Receivable codelist 3 internal id"",
           ""Receivable codelist 4"",
           ""Receivable codelist 4 internal id"",
           ""Receivable codelist 5"",
           ""Receivable codelist 5 internal id"",
           ""Receivable codelist 6"",
           ""Receivable codelist 6 internal id"",  
           ""Invoice number"",
           ""Delivery number"",
           ""Return number"",
           ""Customer internal id"",
           ""Payer internal id"",
           ""Note"")
         select Receivables.RCV_ID as ""Receivable internal id"",
                Receivables.RCV_RealID as ""Receivable id"",
                Receivables.RCV_Sum as ""Overall sum claimed"",
                Receivables.RCV_SumP as ""Overall sum paid"",
                case 
                  when Receivables.RCV_Sum < 0 then @creditItem
                  else @receivableItem
                end as ""Receivable internal type"",
                Receivables.RCV_Issued as ""Issue date"",
                Receivables.RCV_Due as ""Due date"",
                Receivables.RCV_Paid as ""Date and time paid"",
                Receivables.RCV_OrderID as ""Order number"",
                Receivables.RCV_OrdDelDate as  ""Order delivery date"",
                Receivables.RCV_OrdBillDate as ""Order bill date"",
                Receivables.RCV_OrdUsrName as ""Order creators name"",
                Receivables.RCV_Flags as ""Receivable flags"",
                Receivables.RCV_TReserved as ""Receivable reserved text"",
                Receivables.RCV_LReserved as ""Receivable reserved number"",
                Receivables.RCV_NReserved as ""Receivable reserved decimal number"",
                Codelist_CL1.CL_TParam as ""Receivable codelist 1"",
                cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Receivable codelist 1 internal id"",
                Codelist_CL2.CL_TParam as ""Receivable codelist 2"",
                cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Receivable codelist 2 internal id"",
                codelist_CL3.CL_TParam as ""Receivable codelist 3"",
                cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Receivable codelist 3 internal id"",
                Codelist_CL4.CL_TParam as ""Receivable codelist 4"",
                cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Receivable codelist 4 internal id"",
                Codelist_CL5.CL_TParam as ""Receivable codelist 5"",
                cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Receivable codelist 5 internal id"",
                Codelist_CL6.CL_TParam as ""Receivable codelist 6"",
                cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Receivable codelist 6 internal id"",
                Receivables.RCV_InvoiceID as ""Invoice number"",
                Receivables.RCV_DeliveryID as ""Delivery number"",
                Receivables.RCV_ReturnID as ""Return number"",
                Receivables.RCV_CusID as ""Customer internal id"",
                Receivables.RCV_PayerID as ""Payer internal id"",
                Receivables.RCV_Note as ""Note""
          from ReceivablePaymentItem as ReceivablePaymentItem
          join Receivables as Receivables
            on ReceivablePaymentItem.RCV_ID = Receivables.RCV_ID
          left outer join Codelist as Codelist_CL1
            on     Codelist_CL1.CL_ID = @openItemCodelist1
               and Codelist_CL1.CL_KEY = Receivables.RCV_CL1
          left outer join Codelist as Codelist_CL2
            on     Codelist_CL2.CL_ID = @openItemCodelist2
               and Codelist_CL2.CL_KEY = Receivables.RCV_CL2
          left outer join Codelist as Codelist_CL3
            on     Codelist_CL3.CL_ID = @openItemCodelist3
               and Codelist_CL3.CL_KEY = Receivables.RCV_CL3
          left outer join Codelist as Codelist_CL4
            on     Codelist_CL4.CL_ID = @openItemCodelist4
               and Codelist_CL4.CL_KEY = Receivables.RCV_CL4
          left outer join Codelist as Codelist_CL5
            on     Codelist_CL5.CL_ID = @openItemCodelist5
               and Codelist_CL5.CL_KEY = Receivables.RCV_CL5
          left outer join Codelist as Codelist_CL6
            on     Codelist_CL6.CL_ID = @openItemCodelist6
               and Codelist_CL6.CL_KEY = Receivables.RCV_CL6
         where ReceivablePaymentItem.RP_TID = @receivablePaymentInternalId;";

        /// <summary>
        /// Copies the cash registers that hold items of this payment. DISTINCT makes a register
        /// with several such items appear once. A CR_Pay code other than 'M', 'H' or 'C' gives a
        /// null payment type.
        /// </summary>
        private const string InsertPrintingHistoricalCashRegistersStatement = @"
         insert into PrintingCashRegistersView(
           ""Cash register internal id"", 
           ""Cash register name"", 
           ""Cash balance"", 
           ""Payment type"", 
           ""User internal id"")
         select distinct
                 CashRegister.CR_ID as ""Cash register internal id"",
                 CashRegister.CR_Name as ""Cash register name"",
                 CashRegister.CR_CashBal as ""Cash balance"",
                 case CashRegister.CR_Pay 
                     when 'M' then @cash
                     when 'H' then @check
                     when 'C' then @credit
                  end as ""Payment type"",
                 CashRegister.USR_ID as ""User internal id""
           from CashRegisterItem as CashRegisterItem
           inner join CashRegister as CashRegister
                  on CashRegisterItem.CR_ID = CashRegister.CR_ID
          where CashRegisterItem.RP_TID = @receivablePaymentInternalId;";

        /// <summary>
        /// Copies every cash register item whose RP_TID is the payment, reading that one table
        /// directly with no join.
        /// </summary>
        private const string InsertPrintingHistoricalCashRegisterItemsStatement = @"
         insert into PrintingCashRegisterItemsView(
           ""Cash register internal id"", 
           ""Cash register item internal id"",
           ""Cash realization datetime"", 
           ""Total ammount"", 
           ""Total ammount in system currency"", 
           ""Check number"", 
           ""Check date"", 
           ""Cash register item reserved text"", 
           ""Cash register item reserved number"", 
           ""Cash register item reserved decimal number"", 
           ""Description"", 
           ""Direct sale internal id"", 
           ""Receivable payment internal id"", 
           ""Emitting entity"",
           ""Document photo storage filename"",
           ""Deposit internal id"",
           ""Note"")
         select  CashRegisterItem.CR_ID as ""Cash register internal id"",
                 CashRegisterItem.CRI_ID as ""Cash register item internal id"",
                 CashRegisterItem.CRI_Date as ""Cash realization datetime"",
                 CashRegisterItem.CRI_Sum as ""Total ammount"",
                 CashRegisterItem.CRI_SumSys as ""Total ammount in system currency"",
                 CashRegisterItem.CRI_DocumentNumber as ""Check number"",
                 CashRegisterItem.CRI_DocumentDate as ""Check date"",
                 CashRegisterItem.CRI_TReserved as ""Cash register item reserved text"",
                 CashRegisterItem.CRI_LReserved as ""Cash register item reserved number"",
                 CashRegisterItem.CRI_NReserved as ""Cash register item reserved decimal number"",
                 CashRegisterItem.CRI_Desc as ""Description"",
                 CashRegisterItem.ORD_TID as ""Direct sale internal id"",
                 CashRegisterItem.RP_TID as ""Receivable payment internal id"",
                 CashRegisterItem.CRI_EmittingEntity as ""Emitting entity"",
                 CashRegisterItem.CRI_DocumentPhoto_StorageFileName as ""Document photo storage filename"",
                 CashRegisterItem.DEP_ID as ""Deposit internal id"",
                 CashRegisterItem.CRI_Note as ""Note""
           from CashRegisterItem as CashRegisterItem
          where CashRegisterItem.RP_TID = @receivablePaymentInternalId;";

        /// <summary>
        /// Copies the bank note breakdown of the payment's cash register items. Notes are matched
        /// on both CR_ID and CRI_ID, the same pair carried by the cash register items copy.
        /// </summary>
        private const string InsertPrintingCashRegisterItemBankNoteStatement = @"
         insert into PrintingCashRegisterItemBankNoteView(
           ""Cash register internal id"",
           ""Cash register item internal id"",
           ""Bank note id"",
           ""Bank note description"",
           ""Bank note value"",
           ""Bank note quantity"")
       select CashRegisterItemBankNote.CR_ID as ""Cash register internal id"",
              CashRegisterItemBankNote.CRI_ID as ""Cash register item internal id"",
              CashRegisterItemBankNote.CRIB_ID as ""Bank note id"", 
              CashRegisterItemBankNote.CRIB_Description as ""Bank note description"",
              CashRegisterItemBankNote.CRIB_Value as ""Bank note value"",
              CashRegisterItemBankNote.CRIB_Quantity as ""Bank note quantity""
         from CashRegisterItem as CashRegisterItem
           join CashRegisterItemBankNote as CashRegisterItemBankNote
             on CashRegisterItemBankNote.CR_ID = CashRegisterItem.CR_ID
            and CashRegisterItemBankNote.CRI_ID = CashRegisterItem.CRI_ID
          where CashRegisterItem.RP_TID = @receivablePaymentInternalId;";

        /// <summary>
        /// Copies the deposits referenced by the payment's cash register items. The IN subquery
        /// yields each deposit once, even when several items point to it. Items with a null DEP_ID
        /// match no deposit.
        /// </summary>
        private const string InsertPrintingDepositsViewStatement = @"
         insert into PrintingDepositsView(
           ""Deposit internal id"",
           ""Trip internal id"",
           ""User signature"")
       select Deposit.DEP_ID as ""Deposit internal id"",
              Deposit.TRIP_ID as ""Trip internal id"",
              Deposit.DEP_Signature as ""User signature""
         from Deposit as Deposit
          where Deposit.DEP_ID in (
                select CashRegisterItem.DEP_ID
                  from CashRegisterItem as CashRegisterItem
                 where CashRegisterItem.RP_TID = @receivablePaymentInternalId);";

        /// <summary>
        /// None of the delete statements has a WHERE clause, so each one empties its whole printing
        /// table rather than one payment's rows.
        /// </summary>
        private const string DeletePrintingReceivablePaymentsViewStatement = @"
         delete from PrintingReceivablePaymentsView";

        private const string DeletePrintingReceivablePaymentItemsViewStatement = @"
         delete from PrintingReceivablePaymentItemsView";

        private const string DeletePrintingReceivablesViewStatement = @"
         delete from PrintingReceivablesView";

        private const string DeletePrintingCashRegistersViewStatement = @"
         delete from PrintingCashRegistersView";

        private const string DeletePrintingCashRegisterItemsViewStatement = @"
         delete from PrintingCashRegisterItemsView";

        private const string DeletePrintingCashRegisterItemBankNoteViewStatement = @"
         delete from PrintingCashRegisterItemBankNoteView";

        private const string DeletePrintingDepositsViewStatement = @"
         delete from PrintingDepositsView";

        /// <summary>
        /// Replaces the printing tables' contents with the data of the given payment. Only its
        /// PaymentInternalId is used; every other field of the object is ignored. The rows are read
        /// fresh from the source tables.
        /// </summary>
        internal void Save(HistoricalReceivablePayment historicalReceivablePayment)
        {
            var receivablePaymentInternalId = historicalReceivablePayment.PaymentInternalId;

            // The deletes and the seven inserts are issued within one ExecuteWithinTransaction
            // call, so other code does not have to order them against each other.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // Clearing first keeps rows from a previously saved payment from mixing with this
                // one's in the printing tables.
                DeleteReceivablePayment();

                // Each insert reads only the source tables and never the printing tables, so none
                // of these steps feeds data to a later one.
                InitPrintingReceivablePaymentsForFinalView(receivablePaymentInternalId);
                InitPrintingReceivablePaymentItemsForFinalView(receivablePaymentInternalId);
                InitPrintingReceivableForFinalView(receivablePaymentInternalId);
                InitPrintingCashRegistersForFinalView(receivablePaymentInternalId);
                InitPrintingCashRegisterItemsForFinalView(receivablePaymentInternalId);
                InitInsertPrintingCashRegisterItemBankNoteView(receivablePaymentInternalId);
                InitPrintingDepositsView(receivablePaymentInternalId);
            });
        }

        /// <summary>
        /// Fills the payment header copy, binding the two status labels that the CASE expression in
        /// the statement returns.
        /// </summary>
        private void InitPrintingReceivablePaymentsForFinalView(int receivablePaymentInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingHistoricalReceivablePaymentsStatement, true,
                new DbIntParameter("receivablePaymentInternalId", receivablePaymentInternalId),
                new DbStringParameter("statusCreated", ReceivablePaymentStatusCreated),
                new DbStringParameter("statusCancelled", ReceivablePaymentStatusCancelled));
        }

        /// <summary>
        /// Fills the payment items copy. The parameter name in the statement stays
        /// receivablePaymentInternalId even though this argument has a different name.
        /// </summary>
        private void InitPrintingReceivablePaymentItemsForFinalView(int historicalReceivablePaymentId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingHistoricalReceivablePaymentItemsStatement, true,
                new DbIntParameter("receivablePaymentInternalId", historicalReceivablePaymentId));
        }

        /// <summary>
        /// Fills the receivables copy, binding the two type labels and the six codelist ids that
        /// the left joins select by.
        /// </summary>
        private void InitPrintingReceivableForFinalView(int historicalReceivablePaymentId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingHistoricalReceivablesStatement, true,
                new DbIntParameter("receivablePaymentInternalId", historicalReceivablePaymentId),
                new DbStringParameter("creditItem", ReceivablesCreditItem),
                new DbStringParameter("receivableItem", ReceivablesReceivableItem),
                new DbIntParameter("openItemCodelist1", (int)CodelistItemId.OpenItemCodelist1),
                new DbIntParameter("openItemCodelist2", (int)CodelistItemId.OpenItemCodelist2),
                new DbIntParameter("openItemCodelist3", (int)CodelistItemId.OpenItemCodelist3),
                new DbIntParameter("openItemCodelist4", (int)CodelistItemId.OpenItemCodelist4),
                new DbIntParameter("openItemCodelist5", (int)CodelistItemId.OpenItemCodelist5),
                new DbIntParameter("openItemCodelist6", (int)CodelistItemId.OpenItemCodelist6));
        }

        /// <summary>
        /// Fills the cash registers copy, binding the three payment type labels for the CR_Pay CASE
        /// expression.
        /// </summary>
        private void InitPrintingCashRegistersForFinalView(int historicalReceivablePaymentId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingHistoricalCashRegistersStatement, true,
                new DbIntParameter("receivablePaymentInternalId", historicalReceivablePaymentId),
                new DbStringParameter("cash", CashPaymentType),
                new DbStringParameter("check", CheckPaymentType),
                new DbStringParameter("credit", CreditPaymentType));
        }

        /// <summary>
        /// Fills the cash register items copy with all items tied to the payment.
        /// </summary>
        private void InitPrintingCashRegisterItemsForFinalView(int historicalReceivablePaymentId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingHistoricalCashRegisterItemsStatement, true,
                new DbIntParameter("receivablePaymentInternalId", historicalReceivablePaymentId));
        }

        /// <summary>
        /// Fills the bank note copy for the payment's cash register items.
        /// </summary>
        private void InitInsertPrintingCashRegisterItemBankNoteView(int historicalReceivablePaymentId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingCashRegisterItemBankNoteStatement, true,
                new DbIntParameter("receivablePaymentInternalId", historicalReceivablePaymentId));
        }

        /// <summary>
        /// Fills the deposits copy for the deposits referenced by the payment's cash register
        /// items.
        /// </summary>
        private void InitPrintingDepositsView(int historicalReceivablePaymentId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingDepositsViewStatement, true,
                new DbIntParameter("receivablePaymentInternalId", historicalReceivablePaymentId));
        }

        /// <summary>
        /// Empties all seven printing tables, one statement each. No parameters are passed because
        /// the statements clear whole tables. Save calls this before any insert.
        /// </summary>
        private void DeleteReceivablePayment()
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingReceivablePaymentsViewStatement);
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingReceivablePaymentItemsViewStatement);
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingReceivablesViewStatement);
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingCashRegistersViewStatement);
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingCashRegisterItemsViewStatement);
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingCashRegisterItemBankNoteViewStatement);
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingDepositsViewStatement);
        }
    }
}
