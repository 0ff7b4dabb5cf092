namespace Ixritec.ApplicationLayer.Expenses.Data
{
	// The arrangement of the items is meaningful for building a list of ExpenseCollectionActionData items

	public enum ExpenseCollectionAction
	{
		/// <summary>
		/// This order indexes the ExpenseCollectionActionData list, so the members must not be
		/// reordered.
		/// </summary>
		Add,
		Remove,
		Change
	}
}
