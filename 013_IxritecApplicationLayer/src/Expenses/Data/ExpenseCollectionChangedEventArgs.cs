/*
 * Payload of ExpenseListPresenter.CollectionChanged: the expense concerned and whether it was
 * added, changed or removed.
 */
namespace Ixritec.ApplicationLayer.Expenses.Data
{
	public class ExpenseCollectionChangedEventArgs
	{
		internal ExpenseCollectionChangedEventArgs(Expense expense, ExpenseCollectionAction action)
		{
			Expense = expense;
			Action = action;
		}


		public Expense Expense { get; private set; }

		public ExpenseCollectionAction Action { get; private set; }
	}
}
