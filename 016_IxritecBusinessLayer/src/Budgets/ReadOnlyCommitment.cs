/*
 * Base for commitments already stored in the database, all reporting status Created. A subclass
 * calls FillFieldsFromDataReader with a query row to set the shared fields, and supplies its own
 * commitment type.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Budgets
{
   public abstract class ReadOnlyCommitment : Commitment
   {
      private Lazy<Budget> _assignedBudget;
      private Lazy<User> _assignedUser;

      public int CommitmentInternalId { get; private set; }

      /// <summary>
      /// FillFieldsFromDataReader must run before Budget or CommitingUser is read; until then their
      /// Lazy fields are null.
      /// </summary>
      public Budget Budget => _assignedBudget.Value;

      public decimal Amount { get; private set; }

      public string Note { get; private set; }

      public DateTime CommitedDate { get; private set; }

      public User CommitingUser => _assignedUser.Value;

      public override CommitmentStatus Status => CommitmentStatus.Created;

      public abstract CommitmentType Type { get; }

      internal void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         this.Amount = dataReaderRow.GetDecimalValue("Amount").GetValueOrDefault();
         this.CommitedDate = dataReaderRow.GetDateTimeValue("CommitedDate").GetValueOrDefault();
         this.Note = dataReaderRow.GetStringValue("Note");
         this.CommitmentInternalId = dataReaderRow.GetIntValue("CommitmentInternalId").GetValueOrDefault();

         // Null ids become 0 here, so a Budget or User is still built on access, for example with
         // budget id 0 when the column is null. Both objects are created only on first read.
         var budgetInternalId = dataReaderRow.GetIntValue("BudgetInternalId").GetValueOrDefault();
         var territoryInternalId = dataReaderRow.GetIntValue("TerritoryInternalId").GetValueOrDefault();
         var userInternalId = dataReaderRow.GetIntValue("CommitingUser").GetValueOrDefault();

         _assignedBudget = new Lazy<Budget>(() => new Budget(budgetInternalId, territoryInternalId));
         _assignedUser = new Lazy<User>(() => new User(userInternalId));
      }
   }
}
