/*
 * Wraps each database command in a new TransactionDbCommand, so its parameter index always starts
 * at zero.
 */
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.ClientDatabase.Transaction
{
    public class TransactionDbCommandFactory : ITransactionDbCommandFactory
    {
        public ITransactionDbCommand Create(IDatabaseCommand dbCommand)
        {
            return new TransactionDbCommand(dbCommand);
        }
    }
}
