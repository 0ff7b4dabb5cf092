/*
 * Declares a transaction that creates commands and ends in commit or rollback.
 */
namespace Ixritec.Sync.DataCommon.Database.Transaction
{
    public interface IDatabaseTransaction
    {
        void Commit();

        void Rollback();

        IDatabaseCommand CreateCommand();
    }
}
