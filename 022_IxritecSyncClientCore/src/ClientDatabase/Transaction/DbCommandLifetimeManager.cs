/*
 * Hands out database commands for a run of transaction commands. Consecutive transaction commands
 * with the same Id share one command. When the Id changes, the old command is disposed and a new
 * one is created. Cleanup ends the run: it disposes the last command and resets the fields for the
 * next run.
 */
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.ClientDatabase.Transaction
{
    public class DbCommandLifetimeManager : IDbCommandLifetimeManager
    {
        private IDatabaseCommand _lastDbCommand;
        private IDatabaseCommand _lastDisposedDbCommand;
        private string _lastTransactionCommandId;

        public IDatabaseCommand GetDbCommandForTransactionCommand(ITransactionCommand transactionCommand, DataCommon.Database.Transaction.IDatabaseTransaction transaction)
        {
            IDatabaseCommand result;
            // Only the previous Id is kept, so Ids A, A, B, A create three commands.
            if (transactionCommand.Id.Equals(_lastTransactionCommandId))
            {
                result = _lastDbCommand;
            }
            else
            {
                var dbCommand = transaction.CreateCommand();
                result = dbCommand;
                if (_lastDbCommand != null)
                {
                    _lastDbCommand.Dispose();
                    _lastDisposedDbCommand = _lastDbCommand;
                }
                _lastDbCommand = dbCommand;
            }
            _lastTransactionCommandId = transactionCommand.Id;
            return result;
        }

        public void CleanupAfterAllTransactionCommandsExecuted()
        {
            var lastDbCommand = _lastDbCommand;
            var lastDisposedDbCommand = _lastDisposedDbCommand;

            _lastDbCommand = null;
            _lastDisposedDbCommand = null;
            _lastTransactionCommandId = null;

            // Both are null when nothing was handed out, so an empty run disposes nothing.
            if (lastDbCommand != lastDisposedDbCommand)
            {
                lastDbCommand.Dispose();
            }
        }
    }
}
