/*
 * Payment item contract: paid flag with its change event, nullable value, async add to or remove
 * from payment, and budget lookup.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;

namespace Ixritec.ApplicationLayer.Payments
{
	public interface IPaymentItem : IComparablePaymentItem
	{
		bool IsPaid { get; }
		decimal? Value { get; }
		Task AddToPaymentAsync();
		Task RemoveFromPaymentAsync();
		Task<BudgetData> GetBudgetAsync();

		event EventHandler<bool> IsPaidChanged;
	}
}
