/*
 * Records the total one budget is charged by an order, and how much each order item contributes to
 * that total. BudgetSpendingCollection raises Amount and calls AddEditableOrderItem separately for
 * each contribution.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.BusinessLayer.Budgets
{
   public class BudgetSpending
   {
      internal BudgetSpending(Budget budget, decimal intialAmount, bool isSpendingAllowed)
      {
         Budget = budget;
         Amount = intialAmount;
         AmountPerEditableOrderItem = new Dictionary<EditableOrderItem, decimal>();
         IsSpendingAllowed = isSpendingAllowed;
      }

      public Budget Budget { get; }

      public decimal Amount { get; internal set; }

      public Dictionary<EditableOrderItem, decimal> AmountPerEditableOrderItem { get; }

      public bool IsSpendingAllowed { get;  }

      internal void AddEditableOrderItem(EditableOrderItem editableOrderItem, decimal amount)
      {
         // A repeated item adds to its existing share instead of being added again, which
         // Dictionary.Add would reject with an exception.
         if (AmountPerEditableOrderItem.ContainsKey(editableOrderItem))
         {
            AmountPerEditableOrderItem[editableOrderItem] += amount;
            return;
         }
         AmountPerEditableOrderItem.Add(editableOrderItem, amount);
      }
   }
}
