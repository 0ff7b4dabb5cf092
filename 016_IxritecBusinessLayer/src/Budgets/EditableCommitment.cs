/*
 * Holds the budget commitment of an order draft while it is edited. The constructor loads current
 * values either from the TemporaryOrderCommitment row of a draft created from temporary data or
 * from the Commitment row of a saved order. It leaves the defaults when no row exists. The id,
 * budget, amount and note setters write each new value through the draft's temporary repository,
 * so that store follows the edits. The budget, amount and note setters also reset all of the
 * draft's validation. OriginalAmount keeps the amount stored in the Commitment table, while Amount
 * holds the edited value.
 */
using System;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Budgets
{
   public class EditableCommitment : Commitment
   {
      /// <summary>
      /// Used for a saved order. OriginalAmount and Amount read the same stored column, so the two
      /// start equal.
      /// </summary>
      private const string SelectStatement =
         "\r\n         select Commitment.COM_ID as CommitmentInternalId,\r\n" +
         "                Commitment.BUD_ID as BudgetInternalId,\r\n" +
         "                Commitment.TER_ID as TerritoryInternalId,\r\n" +
         "                Commitment.COM_CommitmentAmount as OriginalAmount,\r\n" +
         "                Commitment.COM_CommitmentAmount as Amount,\r\n" +
         "                Commitment.COM_Note as Note\r\n" +
         "           from Commitment\r\n" +
         "          where Commitment.Order_ORD_TID = @ordTid";

      /// <summary>
      /// Used for a draft built from temporary data. The edited values come from
      /// TemporaryOrderCommitment. The left join supplies OriginalAmount from a Commitment row of
      /// the same order when one exists; otherwise it is null, and the loader turns that into 0.
      /// </summary>
      private const string TemporarySelectStatement =
         "\r\n         select TemporaryOrderCommitment.CommitmentInternalId as CommitmentInternalId,\r\n" +
         "                TemporaryOrderCommitment.BudgetInternalId as BudgetInternalId,\r\n" +
         "                TemporaryOrderCommitment.TerritoryInternalId as TerritoryInternalId,\r\n" +
         "                Commitment.COM_CommitmentAmount as OriginalAmount,\r\n" +
         "                TemporaryOrderCommitment.Amount as Amount,\r\n" +
         "                TemporaryOrderCommitment.Note as Note\r\n" +
         "           from TemporaryOrderCommitment\r\n" +
         "                left outer join Commitment\r\n" +
         "                  on Commitment.Order_ORD_TID = TemporaryOrderCommitment.OrderInternalId\r\n" +
         "          where TemporaryOrderCommitment.OrderInternalId = @ordTid";

      private readonly OrderDraft _orderDraft;

      private Lazy<Budget> _assignedBudget;
      private decimal _amount;
      private string _note;
      private int? _commitmentInternalId;

      internal EditableCommitment(OrderDraft orderDraft)
      {
         _orderDraft = orderDraft;

         var database = DatabaseContext.Current.Database;
         // A temporary draft is looked up by its temporary id. A non-temporary draft without an
         // order id is not queried, so every field keeps its default and Budget returns null.
         if (orderDraft.IsCreatedFromTemporary)
         {
            using (var dataReaderRow = database.ExecuteQueryTopOne(TemporarySelectStatement, true,
               new DbStringParameter("ordTid", orderDraft.TemporaryOrderInternalId)))
            {
               if (dataReaderRow != null)
                  this.FillFieldsFromDataReader(dataReaderRow);
            }
         }
         else
         {
            if (orderDraft.OrderInternalId.HasValue)
            {
               using (var dataReaderRow = database.ExecuteQueryTopOne(SelectStatement, true,
                  new DbIntParameter("ordTid", orderDraft.OrderInternalId)))
               {
                  if (dataReaderRow != null)
                     this.FillFieldsFromDataReader(dataReaderRow);
               }
            }
         }
      }

      /// <summary>
      /// Setting the id also stores it for the draft in the temporary repository. The loader writes
      /// the field directly, so loading does not trigger that write.
      /// </summary>
      internal int? CommitmentInternalId
      {
         get { return _commitmentInternalId; }
         set
         {
            _commitmentInternalId = value;
            _orderDraft.OrderTemporaryRepository.Value.UpdateOrderCommitmentInternalId(
               _orderDraft.TemporaryOrderInternalId, value);
         }
      }

      public Budget Budget
      {
         get
         {
            Budget result = null;
            // _assignedBudget stays null until a row is loaded or a budget is set, so a fresh
            // draft reads null here instead of failing.
            if (_assignedBudget != null)
            {
               result = _assignedBudget.Value;
            }
            return result;
         }
         set
         {
            // Wrapping the given value in a Lazy keeps one field type for the loaded and assigned
            // cases. Assigning null makes Budget return null.
            _assignedBudget = new Lazy<Budget>(() => value);
            _orderDraft.OrderTemporaryRepository.Value.UpdateOrderCommitmentBudget(
               _orderDraft.TemporaryOrderInternalId, value);
            _orderDraft.ValidationManager.ResetAllValidation();
         }
      }

      public decimal Amount
      {
         get { return _amount; }
         set
         {
            _amount = value;
            _orderDraft.OrderTemporaryRepository.Value.UpdateOrderCommitmentAmount(_orderDraft.TemporaryOrderInternalId,
               value);
            _orderDraft.ValidationManager.ResetAllValidation();
         }
      }

      public string Note
      {
         get { return _note; }
         set
         {
            _note = value;
            _orderDraft.OrderTemporaryRepository.Value.UpdateOrderCommitmentNote(_orderDraft.TemporaryOrderInternalId,
               value);
            _orderDraft.ValidationManager.ResetAllValidation();
         }
      }

      public override CommitmentStatus Status => CommitmentStatus.Draft;

      internal decimal OriginalAmount { get; set; }

      /// <summary>
      /// Writes straight into the backing fields and bypasses the setters, so loading neither
      /// writes to the temporary repository nor resets validation. A null amount becomes 0 and a
      /// null note stays null.
      /// </summary>
      private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         _commitmentInternalId = dataReaderRow.GetIntValue("CommitmentInternalId");
         _amount = dataReaderRow.GetDecimalValue("Amount").GetValueOrDefault();
         OriginalAmount = dataReaderRow.GetDecimalValue("OriginalAmount").GetValueOrDefault();
         _note = dataReaderRow.GetStringValue("Note");

         var budgetInternalId = dataReaderRow.GetIntValue("BudgetInternalId");
         var territoryInternalId = dataReaderRow.GetIntValue("TerritoryInternalId");
         // The Budget is built on first read and only when both the budget id and the territory id
         // are present. If either is null, for example budget 5 with no territory, Budget returns
         // null.
         _assignedBudget = new Lazy<Budget>(
            () => !budgetInternalId.HasValue || !territoryInternalId.HasValue
                     ? null
                     : new Budget(budgetInternalId.Value, territoryInternalId.Value));
      }
   }
}
