/*
 * Lists the historical cash movements of one cash desk or of one historical payment. It uses the
 * base collection over CashRegisterItem, keyed by CRI_ID and CR_ID, with an extra where clause.
 * Keys are built from each row by CreatePrimaryKey, and Load then reads the desk's pay type and
 * creates the cash or document subclass for that key.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
	public class HistoricalCashMovementCollection : BusinessObjectCollection<CashMovementPrimaryKey, HistoricalCashMovement>
	{
		const string OnlyCashDeskStatement = @" AND
         CashRegisterItem.CR_ID = @crId";

		const string OnlyHistoricalPaymentStatement = @" AND
         CashRegisterItem.RP_TID = @rpTid";

		const string GetCashDeskPayStatement = @"
         select CashRegister.CR_PAY as Pay
         from CashRegister
         where CashRegister.CR_ID = @crId";

		readonly CashDeskTypeConverter _cashDeskTypeConverter;

		/// <summary>
		/// The two constructors differ only in the clause appended to the base query and its
		/// parameter: the desk id is matched against CR_ID, or the payment id against RP_TID.
		/// </summary>
		internal HistoricalCashMovementCollection(CashDesk cashDesk)
			: base("CRI_ID, CR_ID",
			"CashRegisterItem",
			OnlyCashDeskStatement,
			new DbIntParameter("@crId", cashDesk.CashDeskInternalId))
		{
			_cashDeskTypeConverter = new CashDeskTypeConverter();
		}

		internal HistoricalCashMovementCollection(HistoricalReceivablePayment historicalReceivablePayment)
			: base("CRI_ID, CR_ID",
			"CashRegisterItem",
			OnlyHistoricalPaymentStatement,
			new DbIntParameter("@rpTid", historicalReceivablePayment.PaymentInternalId))
		{
			_cashDeskTypeConverter = new CashDeskTypeConverter();
		}

		public HistoricalCashMovement GetCashMovement(CashMovementPrimaryKey cashMovementPrimaryKey)
		{
			return GetObjectByInternalId(cashMovementPrimaryKey);
		}

		public HistoricalCashMovement GetCashMovementAtIndex(int index)
		{
			return GetObjectAtIndex(index);
		}

		internal override CashMovementPrimaryKey CreatePrimaryKey(DbDataReaderData dataReaderData)
		{
			// CRI_ID is passed first and CR_ID second, and a null column becomes 0.
			return new CashMovementPrimaryKey(dataReaderData.GetIntValue("CRI_ID") ?? default(int),
				dataReaderData.GetIntValue("CR_ID") ?? default(int));
		}

		protected override HistoricalCashMovement Load(CashMovementPrimaryKey primaryKey)
		{
			var database = DatabaseContext.Current.Database;
			HistoricalCashMovement historicalCashMovement = null;

			// Each loaded item costs one extra scalar query, and the pay type is compared
			// case-insensitively. A value that matches neither identifier leaves the result null,
			// so a caller can receive null for a key that exists.
			var cashDeskPay = database.ExecuteScalar<string>(GetCashDeskPayStatement, true,
				new DbIntParameter("@crId", primaryKey.CashDeskInternalId));

			if (String.Compare(cashDeskPay, _cashDeskTypeConverter.GetDbIdentifier(CashDeskType.Cash),
				StringComparison.OrdinalIgnoreCase) == 0)
			{
				historicalCashMovement = new HistoricalCashMovementOfTypeCash(primaryKey.CashDeskInternalId,
					primaryKey.CashMovementInternalId);
			}
			else if (String.Compare(cashDeskPay,
				_cashDeskTypeConverter.GetDbIdentifier(CashDeskType.Document), StringComparison.OrdinalIgnoreCase) == 0)
			{
				historicalCashMovement = new HistoricalCashMovementOfTypeDocument(primaryKey.CashDeskInternalId,
					primaryKey.CashMovementInternalId);
			}

			return historicalCashMovement;
		}
	}
}
