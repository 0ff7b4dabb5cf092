/*
 * Contract for turning one database row into a string-valued DataRow.
 */
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.DataWriting.DataRowConverting
{
    public interface IDataRowConverter
    {
        DataRow Convert(IDatabaseRow databaseRow);
    }
}
