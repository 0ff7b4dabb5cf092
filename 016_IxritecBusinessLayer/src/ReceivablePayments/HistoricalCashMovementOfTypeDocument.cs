/*
 * Adds the document details of a cash movement paid by document: its number, date, issuing entity
 * and stored photo file name. The base constructor loads the common fields first, and then a
 * second query on the same desk and item ids reads these columns. A missing row throws
 * RecordNotFoundException.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
	public class HistoricalCashMovementOfTypeDocument : HistoricalCashMovement
	{
		const string CashMovementStatement = @"
         select CashRegisterItem.CRI_DocumentNumber as DocumentNumber,
                CashRegisterItem.CRI_DocumentDate as DocumentDate,
                CashRegisterItem.CRI_EmittingEntity as EmittingEntity,
                CashRegisterItem.CRI_DocumentPhoto_StorageFileName as PhotoName
         from CashRegisterItem
         where CashRegisterItem.CR_ID = @crId
           and CashRegisterItem.CRI_ID = @criId";

		internal HistoricalCashMovementOfTypeDocument(int cashDeskInternalId, int cashMovementInternalId)
			: base(cashDeskInternalId, cashMovementInternalId)
		{
			using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CashMovementStatement, true,
				new DbIntParameter("@crId", cashDeskInternalId),
				new DbIntParameter("@criId", cashMovementInternalId)))
			{
				if (dataReaderRow == null)
				{
					throw new RecordNotFoundException();
				}

				FillFieldsFromDataReader(dataReaderRow);
			}
		}

		public string DocumentNumber { get; private set; }

		public DateTime? DocumentDate { get; private set; }

		public string EmittingEntity { get; private set; }

		public string DocumentPhotoName { get; private set; }

		/// <summary>
		/// This method is private to this class, so it does not replace the base class method of
		/// the same name, and each constructor calls its own. DocumentDate is assigned without a
		/// default, so a null date column stays null.
		/// </summary>
		void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
		{
			DocumentNumber = dataReaderRow.GetStringValue("DocumentNumber", true);
			DocumentDate = dataReaderRow.GetDateTimeValue("DocumentDate");
			EmittingEntity = dataReaderRow.GetStringValue("EmittingEntity", true);
			DocumentPhotoName = dataReaderRow.GetStringValue("PhotoName", true);
		}
	}
}
