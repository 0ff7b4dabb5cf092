/*
 * Contract for wrapping a raw IDatabaseCommand as an ITransactionDbCommand.
 */
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.ClientDatabase.Transaction
{
    public interface ITransactionDbCommandFactory
    {
        ITransactionDbCommand Create(IDatabaseCommand dbCommand);
    }
}
