/*
 * Tells whether an expense reached the database or stays in memory until its parent is saved.
 */
namespace Ixritec.ApplicationLayer.Expenses
{
	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Expenses.ExpenseSaveResult"/>
	/// </summary>
	public enum ExpenseSaveResult
	{
		SavedToDatabase,
		SavedToMemoryRelatedParentMustBeSaved
	}
}
