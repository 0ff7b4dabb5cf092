/*
 * A transaction step with a string Id that runs against an ITransactionDbCommand it is given.
 */
namespace Ixritec.Sync.Client.Core.ClientDatabase.Transaction
{
    public interface ITransactionCommand
    {
        string Id { get; }
        void Execute(ITransactionDbCommand transactionDbCommand);
    }
}
