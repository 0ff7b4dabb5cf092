/*
 * Pairs the kind of validation outcome with a value that says which expense check failed. Both
 * values are set by the internal constructor.
 */
namespace Ixritec.BusinessLayer.Expenses
{
    public class ExpenseValidationResult
    {
        internal ExpenseValidationResult(Infrastructure.ValidationResultType type, ExpenseValidationFailure identification)
        {
            Type = type;
            Identification = identification;
        }

        public Infrastructure.ValidationResultType Type { get; internal set; }
        public ExpenseValidationFailure Identification { get; internal set; }

    }
}
