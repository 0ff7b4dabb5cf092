/*
 * Cash flow origin with fixed codes: deposit or withdrawal 0, receivable payment movement 1.
 */
using Ixritec.BusinessLayer.ReceivablePayments;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
	public enum CashFlowSource
	{
		DepositWithdrawal = 0,
		ReceivablePaymentMovement = 1,
	}
}
