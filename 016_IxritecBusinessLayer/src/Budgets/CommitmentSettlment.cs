/*
 * Settles an existing order commitment. It exposes the wrapped commitment's data read-only and
 * holds the editable settled amount, note and photo name. Settle checks the amount, records the
 * settlement through a BudgetCommitmentRepository and then runs two optional callbacks. The note
 * starts as the commitment's stored note.
 */
using System;
using Ixritec.BusinessLayer.Budgets.Repository;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Budgets
{
   public class CommitmentSettlment
   {
      private readonly ReadOnlyOrderCommitment _commitment;
      private readonly Action _handleOrderCommitmentSettledAction;
      private readonly Action _handleCommitmentSettlmentSettledAction;

      internal CommitmentSettlment(ReadOnlyOrderCommitment commitment, Action handleOrderCommitmentSettledAction, Action handleCommitmentSettlmentSettledAction)
      {
         _commitment = commitment;
         _handleOrderCommitmentSettledAction = handleOrderCommitmentSettledAction;
         _handleCommitmentSettlmentSettledAction = handleCommitmentSettlmentSettledAction;
         this.Note = commitment.Note;
      }

      public Budget Budget => _commitment.Budget;

      public decimal Amount => _commitment.Amount;

      public int OrderInternalId => _commitment.OrderInternalId;

      public decimal? SettledAmount { get; set; }

      public string Note { get; set; }

      public string PhotoName { get; set; }

      public DateTime CommitedDate => _commitment.CommitedDate;

      public User CommitingUser => _commitment.CommitingUser;

      public FinalOrder Order => _commitment.Order;

      /// <summary>
      /// Gives other classes in this assembly the wrapped commitment as its base type.
      /// </summary>
      internal ReadOnlyCommitment Commitment => _commitment;

      /// <summary>
      /// SettledAmount must be set and be no greater than Amount, or InvalidOperationException is
      /// thrown before anything is stored. For example, with Amount 100, 100 and 40 pass but 100.01
      /// fails. The callbacks run only after the repository call returns, the order-commitment one
      /// first, and a null callback is skipped.
      /// </summary>
      public SettledCommitment Settle(User user)
      {
         if (!this.SettledAmount.HasValue)
            throw new InvalidOperationException("Settlement value has to be filled.");
         if (this.SettledAmount.Value > this.Amount)
            throw new InvalidOperationException("Settlement value is exceeding commitment value.");

         var repository = new BudgetCommitmentRepository();
         repository.SettleCommitment(this, user);

         if (_handleOrderCommitmentSettledAction != null)
            _handleOrderCommitmentSettledAction.Invoke();

         if (_handleCommitmentSettlmentSettledAction != null)
            _handleCommitmentSettlmentSettledAction.Invoke();

         return new SettledOrderCommitment(_commitment.CommitmentInternalId);
      }
   }
}
