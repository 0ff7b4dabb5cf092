/*
 * Transaction contract bound to its connection and ended by commit or rollback.
 */
namespace DalleZo.Core.Interfaces.Database
{
    public interface IDbTransaction
    {
        IDbConnection DbConnection { get; }

        void CommitTransaction();
        void RollbackTransaction();
    }
}
