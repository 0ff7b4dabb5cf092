/*
 * Loads one settled, order-linked commitment from the Commitment table and exposes the final order
 * it points to. Both constructors run the same query and differ only in the filter: one uses the
 * commitment's own id, the other the order's id. Each then fills the shared commitment fields and
 * the order-specific fields from the single returned row. Left outer joins let the row come back
 * even when the referenced order, booking sheet row or compensation row is absent, leaving the
 * matching Exists columns null. The linked FinalOrder is built only when Order is first read.
 */
using System;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Budgets
{
    /// <summary>
    /// Commitment whose Type is fixed to Order, created only through the two internal constructors
    /// below.
    /// </summary>
    public class SettledOrderCommitment : SettledCommitment
    {
        internal SettledOrderCommitment(int commitmentInternalId)
        {
            // Each left join checks whether a referenced record exists, so a missing target yields
            // null in its Exists column rather than dropping the commitment row.
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(@"
         SELECT Commitment.COM_ID as CommitmentInternalId,
                Commitment.BUD_ID as BudgetInternalId,
                Commitment.TER_ID as TerritoryInternalId,
                Commitment.COM_CommitedAt as CommitedDate,
                Commitment.COM_CommitedBy as CommitingUser,
                Commitment.COM_Note as Note,
                Commitment.COM_CommitmentAmount as Amount,
                Commitment.COM_SettlementAmount as SettledAmount,
                Commitment.COM_SettledAt as SettledDate,
                Commitment.COM_SettledBy as SettlingUser,
                Commitment.COM_SettlementReceipt_StorageFileName as Photo,
                Commitment.Order_ORD_TID as OrderInternalID,
                Commitment.BookingSheetOrder_BSOH_ID as BSOInternalID,
                Commitment.BookingSheetOrder_BSPG_ID as BSOGInternalID,
                Commitment.BookingSheetOrder_PRD_ID as BSOGPInternalID,
                Commitment.Compensation_ORD_TID as CompensationInternalID,
                Commitment.Compensation_ORDR_ID as CompensationItemInternalID,
                Order_tab.ORD_TID as ExistsOrderInternalID,
                BookingSheetOrderRow.PRD_ID as ExistsBSOGPInternalID,
                OrderRow.ORDR_ID as ExistsCompensationItemInternalID,
                OrderRow.ORDR_IntType as CompensationItemType
         FROM Commitment 
            left outer join Order_tab
               on Order_tab.ORD_TID = Commitment.Order_ORD_TID
            left outer join BookingSheetOrderRow
               on BookingSheetOrderRow.BSOH_ID = Commitment.BookingSheetOrder_BSOH_ID
              and BookingSheetOrderRow.BSPG_ID = Commitment.BookingSheetOrder_BSPG_ID
              and BookingSheetOrderRow.PRD_ID = Commitment.BookingSheetOrder_PRD_ID
            left outer join OrderRow
               on OrderRow.ORD_TID = Commitment.Compensation_ORD_TID
              and OrderRow.ORDR_ID = Commitment.Compensation_ORDR_ID                  
         where Commitment.COM_ID = @com_id", true,
                new DbIntParameter("com_id", commitmentInternalId)))
            {
                // A null row means no commitment has this id, so construction fails instead of
                // returning an empty object.
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                // Both fill calls read from the same open row, so they must stay inside the using
                // block before the row is disposed.
                FillFieldsFromDataReader(dataReaderRow);
                FillOrderFieldsFromDataReader(dataReaderRow);
            }
        }

        internal SettledOrderCommitment(FinalOrder finalOrder)
        {
            // Same query as the id-based constructor, but it finds the commitment through the
            // order it references.
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(@"
         SELECT Commitment.COM_ID as CommitmentInternalId,
                Commitment.BUD_ID as BudgetInternalId,
                Commitment.TER_ID as TerritoryInternalId,
                Commitment.COM_CommitedAt as CommitedDate,
                Commitment.COM_CommitedBy as CommitingUser,
                Commitment.COM_Note as Note,
                Commitment.COM_CommitmentAmount as Amount,
                Commitment.COM_SettlementAmount as SettledAmount,
                Commitment.COM_SettledAt as SettledDate,
                Commitment.COM_SettledBy as SettlingUser,
                Commitment.COM_SettlementReceipt_StorageFileName as Photo,
                Commitment.Order_ORD_TID as OrderInternalID,
                Commitment.BookingSheetOrder_BSOH_ID as BSOInternalID,
                Commitment.BookingSheetOrder_BSPG_ID as BSOGInternalID,
                Commitment.BookingSheetOrder_PRD_ID as BSOGPInternalID,
                Commitment.Compensation_ORD_TID as CompensationInternalID,
                Commitment.Compensation_ORDR_ID as CompensationItemInternalID,
                Order_tab.ORD_TID as ExistsOrderInternalID,
                BookingSheetOrderRow.PRD_ID as ExistsBSOGPInternalID,
                OrderRow.ORDR_ID as ExistsCompensationItemInternalID,
                OrderRow.ORDR_IntType as CompensationItemType
         FROM Commitment 
            left outer join Order_tab
               on Order_tab.ORD_TID = Commitment.Order_ORD_TID
            left outer join BookingSheetOrderRow
               on BookingSheetOrderRow.BSOH_ID = Commitment.BookingSheetOrder_BSOH_ID
              and BookingSheetOrderRow.BSPG_ID = Commitment.BookingSheetOrder_BSPG_ID
              and BookingSheetOrderRow.PRD_ID = Commitment.BookingSheetOrder_PRD_ID
            left outer join OrderRow
               on OrderRow.ORD_TID = Commitment.Compensation_ORD_TID
              and OrderRow.ORDR_ID = Commitment.Compensation_ORDR_ID                  
         where Commitment.Order_ORD_TID = @ord_tid", true,
                new DbIntParameter("ord_tid", finalOrder.OrderInternalId)))
            {
                // A null row here means no commitment references this order's id.
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
                FillOrderFieldsFromDataReader(dataReaderRow);
            }
        }

        /// <summary>
        /// Taken from the commitment's own order foreign key, so it can hold an id even when that
        /// order row no longer exists.
        /// </summary>
        public int OrderInternalId { get; private set; }

        public override CommitmentType Type => CommitmentType.Order;

        private void FillOrderFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null foreign key becomes 0 through GetValueOrDefault.
            OrderInternalId = dataReaderRow.GetIntValue("OrderInternalID").GetValueOrDefault();
            // Uses the joined id rather than the foreign key, so Order is built only when the
            // order row was actually found. For example, key 42 with no matching Order_tab row
            // gives OrderInternalId 42 but Order null.
            var finalOrderInternalId = dataReaderRow.GetIntValue("ExistsOrderInternalID");
            // The captured local keeps the joined id after the reader is disposed, and FinalOrder
            // is built only on first access.
            _finalOrder = new Lazy<FinalOrder>(() =>
            {
                if (!finalOrderInternalId.HasValue)
                {
                    return null;
                }
                return new FinalOrder(finalOrderInternalId.Value, false);
            });
        }

        /// <summary>
        /// Assigned by FillOrderFieldsFromDataReader, which both constructors call, so it is set
        /// once construction completes.
        /// </summary>
        private Lazy<FinalOrder> _finalOrder;
        public FinalOrder Order
        {
            get
            {
                // Lazy runs the factory once, so repeated reads return the same FinalOrder
                // instance, or null when the order row was missing.
                return _finalOrder.Value;
            }
        }
    }
}
