/*
 * Direction of a cash flow: in or out.
 */
using Ixritec.BusinessLayer.ReceivablePayments;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
	public enum CashFlowDirection
	{
		CashIn,
		CashOut,
	}
}
