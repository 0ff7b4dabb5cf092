/*
 * Immutable pair of a severity and a failure identifier, forming one entry of ExpenseValidation.
 * ExpenseListPresenter also puts ExpenseBudgetValidationResult items carrying the overspent budget
 * into the same list.
 */
namespace Ixritec.ApplicationLayer.Expenses
{
	public class ExpenseValidationResult
	{
		private readonly Infrastructure.ValidationResultType _type;
		private readonly ExpenseValidationFailure _expenseValidationFailure;

		internal ExpenseValidationResult(Infrastructure.ValidationResultType type, ExpenseValidationFailure expenseValidationFailure)
		{
			_type = type;
			_expenseValidationFailure = expenseValidationFailure;
		}

		public Infrastructure.ValidationResultType Type
		{
			get
			{
				return _type;
			}
		}

		public ExpenseValidationFailure Identification
		{
			get
			{
				return _expenseValidationFailure;
			}
		}
	}
}
