/*
 * Lists stored receivable payments of one customer or one user, or those that contain items of one
 * open item. It uses the base collection over ReceivablePayment, keyed by RP_TID. Each constructor
 * appends its own where clause and orders the newest payment date first, and each payment is built
 * from its key in Load.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
	public class HistoricalReceivablePaymentCollection : BusinessObjectCollection<int, HistoricalReceivablePayment>
	{
		const string OnlyCustomerStatement = @" AND
         ReceivablePayment.CUS_ID = @cusId";

		const string OnlyUserStatement = @" AND
         ReceivablePayment.USR_ID = @userId";

		const string OnlyOpenItemStatement = @" AND
         ReceivablePayment.RP_TID in (select RP_TID from ReceivablePaymentItem where RCV_ID = @oiId)";

		internal HistoricalReceivablePaymentCollection(Customers.Customer customer)
			: base("RP_TID",
			"ReceivablePayment",
			OnlyCustomerStatement,
			new DbIntParameter("@cusId", customer.CustomerInternalId))
		{
			// datetime(...,'localtime') is the SQLite date function, so the sort compares payment
			// dates converted to local time.
			SetItemsOrder(new SortingDescription("datetime(RP_Date,'localtime')", SortingDirection.Descending));
		}

		internal HistoricalReceivablePaymentCollection(OpenItem openItem)
			: base("RP_TID",
			"ReceivablePayment",
			OnlyOpenItemStatement,
			new DbIntParameter("@oiId", openItem.OpenItemInternalId))
		{
			SetItemsOrder(new SortingDescription("datetime(RP_Date,'localtime')", SortingDirection.Descending));
		}

		internal HistoricalReceivablePaymentCollection(Users.User user)
			: base("RP_TID",
			"ReceivablePayment",
			OnlyUserStatement,
			new DbIntParameter("@userId", user.UserInternalId))
		{
			SetItemsOrder(new SortingDescription("datetime(RP_Date,'localtime')", SortingDirection.Descending));
		}

		public HistoricalReceivablePayment GetPayment(int paymentIntenralId)
		{
			return GetObjectByInternalId(paymentIntenralId);
		}

		public HistoricalReceivablePayment GetPaymentAtIndex(int index)
		{
			return GetObjectAtIndex(index);
		}

		/// <summary>
		/// Hides the base LoadItems so that callers can pass only this payment filter builder.
		/// </summary>
		public new IEnumerable<int> LoadItems(HistoricalReceivablePaymentCollectionFilterBuilder filterBuilder)
		{
			return base.LoadItems(filterBuilder);
		}

		/// <summary>
		/// A key with no row makes the constructor throw RecordNotFoundException.
		/// </summary>
		protected override HistoricalReceivablePayment Load(int primaryKey)
		{
			return new HistoricalReceivablePayment(primaryKey);
		}
	}
}
