/*
 * Declares index-based access to one row's values, column names and database types.
 */
namespace Ixritec.Sync.DataCommon.Database
{
    public interface IDatabaseRow
    {
        int FieldCount { get; }

        object GetFieldValue(int index);

        string GetFieldName(int index);

        DbFieldType GetDbType(int index);
    }
}
