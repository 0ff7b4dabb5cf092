/*
 * Holds the fields shared by every settled commitment kind and fills them from one joined query
 * row. Subclass constructors call FillFieldsFromDataReader. It copies scalar columns at once and
 * defers the budget and both users to Lazy wrappers that build each object once, on first access.
 */
namespace Ixritec.BusinessLayer.Budgets
{
   using System;

   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
   using Ixritec.BusinessLayer.Users;

   public abstract class SettledCommitment : Commitment
   {
      /// <summary>
      /// These stay null until FillFieldsFromDataReader runs. Reading Budget, CommitingUser or
      /// SettlingUser before then throws NullReferenceException.
      /// </summary>
      private Lazy<Budget> _assignedBudget;
      private Lazy<User> _comittingUser;
      private Lazy<User> _settlingUser;

      public int CommitmentInternalId { get; private set; }

      public Budget Budget => _assignedBudget.Value;

      public decimal Amount { get; private set; }

      public decimal SettledAmount { get; private set; }

      public string Note { get; private set; }

      public string PhotoName { get; private set; }

      public DateTime CommitedDate { get; private set; }

      public DateTime SettledDate { get; private set; }

      public User CommitingUser => _comittingUser.Value;

      public User SettlingUser => _settlingUser.Value;

      /// <summary>
      /// Fixed to Settled for every subclass, because the row's status column is not read when
      /// loading.
      /// </summary>
      public override CommitmentStatus Status => CommitmentStatus.Settled;

      public abstract CommitmentType Type { get; }

      internal void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         // Null columns collapse to defaults: 0 for amounts and ids, and DateTime.MinValue for
         // dates. A row without a settlement timestamp therefore shows SettledDate as 0001-01-01.
         this.Amount = dataReaderRow.GetDecimalValue("Amount").GetValueOrDefault();
         this.CommitedDate = dataReaderRow.GetDateTimeValue("CommitedDate").GetValueOrDefault();
         this.SettledDate = dataReaderRow.GetDateTimeValue("SettledDate").GetValueOrDefault();
         this.Note = dataReaderRow.GetStringValue("Note", true);
         this.PhotoName = dataReaderRow.GetStringValue("Photo", true);
         this.SettledAmount = dataReaderRow.GetDecimalValue("SettledAmount").GetValueOrDefault();
         this.CommitmentInternalId = dataReaderRow.GetIntValue("CommitmentInternalId").GetValueOrDefault();

         int budgetInternalId = dataReaderRow.GetIntValue("BudgetInternalId").GetValueOrDefault();
         int territoryInternalId = dataReaderRow.GetIntValue("TerritoryInternalId").GetValueOrDefault();
         int comittingUserInternalId = dataReaderRow.GetIntValue("CommitingUser").GetValueOrDefault();
         int settlingUserInternalId = dataReaderRow.GetIntValue("SettlingUser").GetValueOrDefault();

         // The ids are copied into locals, so the lambdas capture plain ints and not the reader,
         // which is disposed after the constructor. A budget is identified by its budget id and
         // territory id together.
         this._assignedBudget = new Lazy<Budget>(() => new Budget(budgetInternalId, territoryInternalId));
         this._comittingUser = new Lazy<User>(() => new User(comittingUserInternalId));
         this._settlingUser = new Lazy<User>(() => new User(settlingUserInternalId));
      }
   }
}
