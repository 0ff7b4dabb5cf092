/*
 * Presents the current row of an Ixritec.SQLite reader as an IDatabaseRow. Values and names come
 * from the live reader, while column types come from the DatabaseField list supplied by the caller
 * of the query rather than from the reader.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.SQLite;

namespace Ixritec.Sync.CommonImplementations.SQLiteDatabase
{
  public class SQLiteDatabaseRow : IDatabaseRow
  {
    private readonly SQLiteDataReader dataRecord;
    private readonly IEnumerable<DatabaseField> databaseFields;

    public SQLiteDatabaseRow(SQLiteDataReader dataRecord, IEnumerable<DatabaseField> databaseFields)
    {
      this.dataRecord = dataRecord;
      this.databaseFields = databaseFields;
    }

    public int FieldCount
    {
      get { return dataRecord.FiledCount; }
    }

    public object GetFieldValue(int index)
    {
      // Returns the value as the reader gives it, with no null mapping such as the one in
      // DatabaseRow.
      return dataRecord[index];
    }

    public string GetFieldName(int index)
    {
      return dataRecord.GetName(index);
    }

    public DbFieldType GetDbType(int index)
    {
      // First throws when no field has this column's name; names are compared with ==, so the
      // match is exact and case-sensitive.
      return databaseFields.First(x => x.Name == dataRecord.GetName(index)).DbType;
    }
  }

}
