/*
 * Abstract base whose derived types report a CommitmentStatus through Status.
 */
namespace Ixritec.BusinessLayer.Budgets
{
   public abstract class Commitment
   {
      public abstract CommitmentStatus Status { get; }
   }
}
