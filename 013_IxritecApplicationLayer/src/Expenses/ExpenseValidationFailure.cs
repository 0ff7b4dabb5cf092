/*
 * Reasons an expense fails validation: a missing value, a missing type, or an overspent budget.
 */
namespace Ixritec.ApplicationLayer.Expenses
{
	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Expenses.ExpenseValidationFailure"/>
	/// </summary>
	public enum ExpenseValidationFailure
	{
		EmptyValue,
		EmptyType,
		OverspentBudget
	}
}
