/*
 * Exposes the current record of an ADO.NET reader as an IDatabaseRow. Values are read straight
 * from the live record with DBNull turned into null, and each column type comes from passing the
 * provider's type name through the injected converter.
 */
using System.Data;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.CommonImplementations.Database
{
  using DbType = System.Data.DbType;

  public class DatabaseRow : IDatabaseRow
  {
    /// <summary>
    /// Not a copy: reads follow the reader, so a row only holds meaningful values until the reader
    /// advances.
    /// </summary>
    private readonly IDataRecord dataRecord;
    private readonly IDbTypeConverter dbTypeConverter;

    public DatabaseRow(IDataRecord dataRecord, IDbTypeConverter dbType)
    {
      this.dataRecord = dataRecord;
      dbTypeConverter = dbType;
    }

    public int FieldCount
    {
      get { return dataRecord.FieldCount; }
    }

    public DbFieldType GetDbType(int index)
    {
      return dbTypeConverter.Convert(dataRecord.GetDataTypeName(index));
    }

    public object GetFieldValue(int index)
    {
      var result = dataRecord.GetValue(index);
      if (result == System.DBNull.Value)
      {
        result = null;
      }

      return result;
    }

    public object GetFieldValue(string fieldName)
    {
      // Looks the value up through the record's name indexer and applies the same DBNull-to-null
      // mapping as the index overload.
      var result = dataRecord[fieldName];

      if (result == System.DBNull.Value)
      {
        result = null;
      }

      return result;
    }

    public string GetFieldName(int index)
    {
      return dataRecord.GetName(index);
    }
  }
}
