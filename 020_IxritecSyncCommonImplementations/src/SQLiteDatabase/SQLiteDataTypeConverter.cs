/*
 * Maps SQLite declared column type names to a .NET Type and to a DbFieldType, using two fixed
 * tables built once by the static constructor. Both lookups strip any size or precision suffix,
 * trim the name and lower-case it before searching. Unknown names fall back to a default: string
 * for Convert and BigInt for ConvertToDbType. SQLiteDatabaseConnection.GetTableSchema calls both
 * on each column's declared type.
 */
using System;
using System.Collections.Generic;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.CommonImplementations.SQLiteDatabase
{
  public class SQLiteDataTypeConverter
  {
    /// <summary>
    /// Keys are lower-case base type names; the tables are filled only by the static constructor
    /// and not changed afterwards.
    /// </summary>
    private static readonly Dictionary<string, Type> TypeMapping;
    private static readonly Dictionary<string, DbFieldType> DbTypeMapping;
    
    public DbFieldType ConvertToDbType(string sqlDataType)
    {
      // Unknown names, including empty ones, yield BigInt. For example, 'TEXT' has no entry, so it
      // maps to BigInt here while Convert maps it to string.
      DbFieldType result = DbFieldType.BigInt;
      // Example: 'DECIMAL(10,2)' becomes 'DECIMAL' and then 'decimal', which maps to
      // DbFieldType.Decimal.
      string modifiedSqlDataType = GetSqlDataTypeWithoutSize(sqlDataType).ToLowerInvariant();
      if (DbTypeMapping.ContainsKey(modifiedSqlDataType))
      {
        result = DbTypeMapping[modifiedSqlDataType];
      }

      return result;
    }

    /// <summary>
    /// Same normalisation as above. 'date' appears only in the DbFieldType table, so here it falls
    /// back to string while ConvertToDbType gives Date.
    /// </summary>
    public Type Convert(string sqlDataType)
    {
      Type result = typeof(string);
      string modifiedSqlDataType = GetSqlDataTypeWithoutSize(sqlDataType).ToLowerInvariant();
      if (TypeMapping.ContainsKey(modifiedSqlDataType))
      {
        result = TypeMapping[modifiedSqlDataType];
      }

      return result;
    }

    private string GetSqlDataTypeWithoutSize(string sqlDataType)
    {
      string modifiedSqlDataType = sqlDataType;
      // The test is index > 0 rather than >= 0, so a name starting with '(' keeps its full text. A
      // null name throws at IndexOf, before any lookup.
      int index = sqlDataType.IndexOf("(", StringComparison.Ordinal);

      if (index > 0)
      {
        modifiedSqlDataType = sqlDataType.Substring(0,index);
      }

      // Trim removes a space left before the parenthesis: 'varchar (20)' becomes 'varchar'.
      modifiedSqlDataType = modifiedSqlDataType.Trim();

      return modifiedSqlDataType;
    }

    static SQLiteDataTypeConverter()
    {
      // blob and varbinary both map to byte[], and numeric maps to Double here but to Decimal in
      // the DbFieldType table below.
      Dictionary<string, Type> typeMapping = new Dictionary<string, Type>();
      typeMapping.Add("bigint", typeof(long));
      typeMapping.Add("binary", typeof(Byte[]));
      typeMapping.Add("bit", typeof(Boolean));
      typeMapping.Add("datetime", typeof(DateTime));
      typeMapping.Add("decimal", typeof(Decimal));
      typeMapping.Add("float", typeof(Double));
      typeMapping.Add("image", typeof(Byte[]));
      typeMapping.Add("integer", typeof(int));
      typeMapping.Add("money", typeof(Double));
      typeMapping.Add("numeric", typeof(Double));
      typeMapping.Add("real", typeof(Double));
      typeMapping.Add("smalldatetime", typeof(DateTime));
      typeMapping.Add("smallint", typeof(Int16));
      typeMapping.Add("smallmoney", typeof(Double));
      typeMapping.Add("timestamp", typeof(DateTime));
      typeMapping.Add("tinyint", typeof(Byte));
      typeMapping.Add("varbinary", typeof(Byte[]));
      typeMapping.Add("blob", typeof(Byte[]));
      TypeMapping = typeMapping;

      Dictionary<string, DbFieldType> dbTypeMapping = new Dictionary<string, DbFieldType>();
      dbTypeMapping.Add("bigint", DbFieldType.BigInt);
      dbTypeMapping.Add("binary", DbFieldType.Binary);
      dbTypeMapping.Add("bit", DbFieldType.Bit);
      dbTypeMapping.Add("datetime", DbFieldType.DateTime);
      dbTypeMapping.Add("date", DbFieldType.Date);
      dbTypeMapping.Add("decimal", DbFieldType.Decimal);
      dbTypeMapping.Add("float", DbFieldType.Float);
      dbTypeMapping.Add("image", DbFieldType.Image);
      dbTypeMapping.Add("integer", DbFieldType.Int);
      dbTypeMapping.Add("money", DbFieldType.Money);
      dbTypeMapping.Add("numeric", DbFieldType.Decimal);
      dbTypeMapping.Add("real", DbFieldType.Real);
      dbTypeMapping.Add("smalldatetime", DbFieldType.SmallDateTime);
      dbTypeMapping.Add("smallint", DbFieldType.SmallInt);
      dbTypeMapping.Add("smallmoney", DbFieldType.SmallMoney);
      dbTypeMapping.Add("timestamp", DbFieldType.Timestamp);
      dbTypeMapping.Add("tinyint", DbFieldType.TinyInt);
      dbTypeMapping.Add("varbinary", DbFieldType.VarBinary);
      dbTypeMapping.Add("blob", DbFieldType.VarBinary);
      DbTypeMapping = dbTypeMapping;
    }
  }
}
