/*
 * Loads the stored fields of one cash register item, keyed by the desk id and item id given to the
 * constructor, into an existing ICashMovement. FillCashMovement overwrites the sum, description,
 * note and reserved fields, but not the keys.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.ReceivablePayments.Repository
{
    internal class CashMovementRepository
    {
        private const string CashMovementStatement = @"
         select CashRegisterItem.CRI_Sum as Sum,
                CashRegisterItem.CRI_Desc as Description,
                CashRegisterItem.CRI_Note as Note,                
                CashRegisterItem.CRI_TReserved as TReserved,
                CashRegisterItem.CRI_LReserved as LReserved,
                CashRegisterItem.CRI_NReserved as NReserved
         from CashRegisterItem
         where CashRegisterItem.CR_ID = @crId
           and CashRegisterItem.CRI_ID = @criId";

        private readonly int _cashDeskInternalId;
        private readonly int _cashMovementInternalId;

        internal CashMovementRepository(int cashDeskInternalId, int cashMovementInternalId)
        {
            _cashDeskInternalId = cashDeskInternalId;
            _cashMovementInternalId = cashMovementInternalId;
        }

        internal void FillCashMovement(ICashMovement cashMovement)
        {
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(CashMovementStatement, true,
                new DbIntParameter("@crId", _cashDeskInternalId),
                new DbIntParameter("@criId", _cashMovementInternalId)))
            {
                // A missing row throws RecordNotFoundException before any field of the movement is
                // touched.
                if (row == null)
                {
                    throw new RecordNotFoundException();
                }

                // A null stored sum becomes 0, while the reserved decimal and integer fields may
                // stay null. The sum comes back signed as stored, negative for cash out.
                cashMovement.Sum = row.GetDecimalValue("Sum") ?? 0;
                cashMovement.Description = row.GetStringValue("Description", true);
                cashMovement.Note = row.GetStringValue("Note", true);
                cashMovement.TextField = row.GetStringValue("TReserved", true);
                cashMovement.DecimalField = row.GetDecimalValue("NReserved");
                cashMovement.IntegerField = row.GetIntValue("LReserved");
            }
        }
    }
}
