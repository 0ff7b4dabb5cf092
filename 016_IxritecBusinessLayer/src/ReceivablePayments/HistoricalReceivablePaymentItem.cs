/*
 * Represents one open item settled by a stored payment. The paid Sum is filled by
 * ReceivablePaymentItemRepository through the explicit interface setter.
 */
using System;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
	public class HistoricalReceivablePaymentItem : IReceivablePaymentItem
	{
		readonly Lazy<OpenItem> _openItem;

		internal HistoricalReceivablePaymentItem(HistoricalReceivablePayment historicalReceivablePayment, int openItemInternalId)
		{
			// The OpenItem is built on first access with the payment's User and Customer, which
			// loads those lazily too.
			_openItem = new Lazy<OpenItem>(() =>
			{
				return new OpenItem(openItemInternalId, historicalReceivablePayment.User, historicalReceivablePayment.Customer);
			});

			var paymentItemRepository = new ReceivablePaymentItemRepository();
			paymentItemRepository.FillPaymentItem(this, historicalReceivablePayment.PaymentInternalId, openItemInternalId);
		}

		public OpenItem OpenItem { get { return _openItem.Value; } }

		public decimal Sum { get { return AsReceivablePaymentItem.Sum; } }

		decimal IReceivablePaymentItem.Sum { get; set; }

		IReceivablePaymentItem AsReceivablePaymentItem { get { return this; } }
	}
}
