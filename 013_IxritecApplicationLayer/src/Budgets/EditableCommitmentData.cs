/*
 * Plain holder for an EditableCommitment's budget, amount and note. GetEditableData fills it,
 * callers change its properties, and SetEditableDataAsync applies all three values at once.
 */
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Budgets
{
    public class EditableCommitmentData
    {
        #region Ctor

        internal EditableCommitmentData(Budget budget, decimal amount, string note)
        {
            Budget = budget;
            Amount = amount;
            Note = note;
        }

        #endregion

        #region Properties

        public Budget Budget { get; set; }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal Amount { get; set; }

        public string Note { get; set; }

        #endregion
    }
}
