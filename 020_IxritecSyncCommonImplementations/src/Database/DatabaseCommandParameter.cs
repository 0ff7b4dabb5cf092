/*
 * Wraps an ADO.NET IDataParameter so callers see plain .NET values: null is stored as DBNull.Value
 * and DBNull.Value reads back as null. The binary flag is kept as the parameter's DbType.
 */
using System.Data;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.CommonImplementations.Database
{
  public class DatabaseCommandParameter : IDatabaseCommandParameter
  {
    private readonly IDataParameter dataParameter;

    public DatabaseCommandParameter(IDataParameter dataParameter)
    {
      this.dataParameter = dataParameter;
    }

    public string Name
    {
      get 
      {
        return dataParameter.ParameterName;
      }
      set
      {
        dataParameter.ParameterName = value;
      }
    }

    public object Value
    {
      get
      {
        object result = dataParameter.Value;
        // Together with the setter, this makes null and DBNull interchangeable to callers, because
        // the provider uses DBNull for SQL NULL.
        if (dataParameter.Value == System.DBNull.Value)
        {
          result = null;
        }

        return result;
      }
      set
      {
        dataParameter.Value = value;
        if (value == null)
        {
          dataParameter.Value = System.DBNull.Value;
        }
      }
    }

    public bool IsBinary
    {
      get
      {
        return dataParameter.DbType == DbType.Binary;
      }
      set
      {
        // Assigning false forces DbType.String, so any earlier type such as Int32 is replaced.
        if (value)
        {
          dataParameter.DbType = DbType.Binary;
        }
        else
        {
          dataParameter.DbType = DbType.String;
        }
      }
    }
  }
}
