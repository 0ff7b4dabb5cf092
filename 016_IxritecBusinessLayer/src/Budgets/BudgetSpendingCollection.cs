/*
 * Gathers the budget charges of an order into one BudgetSpending per budget, keyed by
 * BudgetPrimaryKey. Which source is used depends on the constructor: a draft's items, the stored
 * rows of a final order, or a single order item. LoadItems or LoadItemsWithCommitment fills the
 * dictionary and then snapshots its values into _items. Indexing, Count and enumeration read only
 * that snapshot, so they throw a NullReferenceException until one of the loads has run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;

namespace Ixritec.BusinessLayer.Budgets
{
   public class BudgetSpendingCollection : IEnumerable<BudgetSpending>
   {
      private const string BudgetSpendingStatement = @"
         select BudgetSpending.BUD_ID as BudgetId,
                BudgetSpending.TER_ID as TerritoryId,
                BudgetSpending.BS_Amount as Amount 
           from BudgetSpending
         where BudgetSpending.Order_ORD_TID = @orderId";

      private readonly FinalOrder _finalOrder;
      private readonly OrderDraft _draft;
      private readonly EditableOrderItem _editableOrderItem;
      private List<BudgetSpending> _items;
      private readonly Dictionary<BudgetPrimaryKey, BudgetSpending> _itemsDictionary = new Dictionary<BudgetPrimaryKey, BudgetSpending>();
      /// <summary>
      /// Only the draft constructor can set this. When true, the budgets come from the unfiltered
      /// discount list and each spending asks the draft whether it is allowed. When false, every
      /// spending counts as allowed.
      /// </summary>
      private readonly bool _withoutTerritoryUserAllowanceAndAmountFilter;


      internal BudgetSpendingCollection(OrderDraft draft, bool withoutTerritoryUserAllowanceAndAmountFilter)
      {
         _draft = draft;
         _withoutTerritoryUserAllowanceAndAmountFilter = withoutTerritoryUserAllowanceAndAmountFilter;
      }

      internal BudgetSpendingCollection(FinalOrder finalOrder)
      {
         _finalOrder = finalOrder;
      }

      internal BudgetSpendingCollection(EditableOrderItem editableOrderItem)
      {
         _editableOrderItem = editableOrderItem;
      }

      public void LoadItems()
      {
         // Clearing first keeps a repeated load from adding the amounts a second time.
         _itemsDictionary.Clear();
         if (_draft != null)
         {
            EditableOrderItemCollection editableOrderItemCollection = new EditableOrderItemCollection(_draft);
            editableOrderItemCollection.LoadItems();
            ProcessOrderItems(editableOrderItemCollection);
         }
         else if (_finalOrder != null)
         {
            LoadFinalBudgetSpending();
         }
         else if (_editableOrderItem != null)
         {
            ProcessOrderItem(_editableOrderItem);
         }
         // The snapshot keeps whatever order the dictionary returns; later changes to the
         // dictionary are not seen until the next load.
         _items = _itemsDictionary.Values.ToList();
      }

      internal void LoadItemsWithCommitment(EditableOrderItemCollection loadedOrderItems)
      {
         // Reuses an already loaded collection so the caller's items are not queried again.
         if (!loadedOrderItems.IsLoaded)
         {
            loadedOrderItems.LoadItems();
         }
         _itemsDictionary.Clear();
         ProcessOrderItems(loadedOrderItems);
         // Runs after the items so that the commitment amount adds onto any total the items
         // already built for the same budget.
         ProcessCommitment();
         _items = _itemsDictionary.Values.ToList();
      }

      public BudgetSpending GetBudgetSpendingAtIndex(int index)
      {
         return _items[index];
      }

      public int Count()
      {
         return _items.Count;
      }

      private void ProcessOrderItems(IEnumerable<EditableOrderItem> loadedOrderItems)
      {
         foreach (EditableOrderItem item in loadedOrderItems)
         {
            ProcessOrderItem(item);
         }
      }

      private void ProcessOrderItem(EditableOrderItem editableOrderItem)
      {
         // Items with zero or negative quantity charge no budget.
         if (editableOrderItem.Quantity > 0)
         {
            AppliedDiscountCollection appliedDiscountCollection = editableOrderItem.AppliedDiscounts;
            appliedDiscountCollection.LoadItems();
            foreach (AppliedDiscount appliedDiscount in appliedDiscountCollection)
            {
               foreach (BudgetData budgetData in (_withoutTerritoryUserAllowanceAndAmountFilter ? appliedDiscount.BudgetWithoutTerritoryUserAllowanceAndAmountFilter : appliedDiscount.Budgets))
               {
                  // Entries that are plain BudgetData rather than Budget carry no PrimaryKey and
                  // are skipped.
                  Budget budget = budgetData as Budget;
                  if (budget != null)
                  {
                     // The full discount amount is charged to every budget of the discount. A
                     // quantity of 3 on a discount with two budgets adds GetBudgetSpending(3) to
                     // each of them.
                     decimal currentBudgetAmount = appliedDiscount.GetBudgetSpending(editableOrderItem.Quantity);
                     if (_itemsDictionary.ContainsKey(budget.PrimaryKey))
                     {
                        _itemsDictionary[budget.PrimaryKey].Amount += currentBudgetAmount;
                     }
                     else
                     {
                        // Short-circuiting means _draft is only used when the flag is true, which
                        // the draft constructor alone can set.
                        _itemsDictionary.Add(budget.PrimaryKey, new BudgetSpending(budget,
                                                                                   currentBudgetAmount,
                                                                                   !_withoutTerritoryUserAllowanceAndAmountFilter || _draft.IsBudgetSpendingAllowed(budget)));
                     }
                     // Records this item's share after the entry is sure to exist, whether it was
                     // just created or already there.
                     _itemsDictionary[budget.PrimaryKey].AddEditableOrderItem(editableOrderItem, currentBudgetAmount);
                  }
               }
            }
         }
      }

      private void LoadFinalBudgetSpending()
      {
         using (DbDataReader dbDataReader = DatabaseContext.Current.Database.ExecuteQuery(BudgetSpendingStatement, true, new DbIntParameter("orderId", _finalOrder.OrderInternalId)))
         {
            foreach (DbDataReaderData dataReaderRow in dbDataReader)
            {
               // NULL columns become 0 through GetValueOrDefault.
               int budgetInternalId = dataReaderRow.GetIntValue("BudgetId").GetValueOrDefault();
               int territoryInternalId = dataReaderRow.GetIntValue("TerritoryId").GetValueOrDefault();
               decimal amount = dataReaderRow.GetDecimalValue("Amount").GetValueOrDefault();
               Budget budget = new Budget(budgetInternalId, territoryInternalId);
               // Stored spendings are always marked allowed, and their per-item map stays empty.
               _itemsDictionary.Add(budget.PrimaryKey, new BudgetSpending(budget, amount, true));
            }
         }
      }

      private void ProcessCommitment()
      {
         // A commitment counts only when it has a budget and a positive amount. It raises the
         // total but is not recorded under any order item.
         if (_draft.Commitment.Budget != null && _draft.Commitment.Amount > 0)
         {
            if (_itemsDictionary.ContainsKey(_draft.Commitment.Budget.PrimaryKey))
            {
               _itemsDictionary[_draft.Commitment.Budget.PrimaryKey].Amount += _draft.Commitment.Amount;
            }
            else
            {
               _itemsDictionary.Add(_draft.Commitment.Budget.PrimaryKey, new BudgetSpending(_draft.Commitment.Budget,
                                                                                            _draft.Commitment.Amount,
                                                                                            !_withoutTerritoryUserAllowanceAndAmountFilter || _draft.IsBudgetSpendingAllowed(_draft.Commitment.Budget)));
            }
         }
      }

      public IEnumerator<BudgetSpending> GetEnumerator()
      {
         // The enumerator is fixed to the Count taken at this call and reads items through the
         // index getter.
         return new BusinessObjectCollectionEnumerateor<BudgetSpending>(GetBudgetSpendingAtIndex, Count());
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
   }
}
