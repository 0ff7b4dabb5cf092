/*
 * Contract for running a sequence of transaction commands against one database connection.
 */
using System.Collections.Generic;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.ClientDatabase.Transaction
{
    public interface ITransactionCommandsExecutor
    {
        void Execute(IDatabaseConnection databaseConnection, IEnumerable<ITransactionCommand> transactionCommands);
    }
}
