/*
 * Implements IDatabaseConnection over any ADO.NET IDbConnection, creating a short-lived command
 * for each call and disposing it when the call ends. Rows become objects in one of two ways:
 * through the injected IAutoTransformer, or through a caller callback that reads a DatabaseRow. In
 * both cases the injected IDbTypeConverter turns provider type names into DbFieldType.
 * AddParametersToCommand copies the caller's parameters onto each new command before it runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataCommon.Database.Transaction;

namespace Ixritec.Sync.CommonImplementations.Database
{
  using DbType = System.Data.DbType;

  public class DatabaseConnection : IDatabaseConnection
  {
    /// <summary>
    /// Owned by this object: Dispose disposes it.
    /// </summary>
    private readonly IDbConnection connection;
    private readonly IAutoTransformer autoTransformer;
    private readonly IDbTypeConverter dbTypeConverter;

    public DatabaseConnection(IDbConnection connection, IAutoTransformer autoTransformer, IDbTypeConverter dbTypeConverter)
    {
      this.connection = connection;
      this.autoTransformer = autoTransformer;
      this.dbTypeConverter = dbTypeConverter;
    }

    public IDatabaseTransaction BeginTransaction()
    {
      // Commands created by the other methods here do not set their Transaction property; commands
      // made by DatabaseTransaction.CreateCommand do.
      return new DatabaseTransaction(connection.BeginTransaction());
    }

    public IEnumerable<DatabaseField> GetTableSchema(string tableName)
    {
      // Reads at most one row, only to get column metadata. A ']' in the name is doubled so the
      // name stays inside the bracket quoting: a]b becomes [a]]b]. A null name becomes an empty
      // one.
      string sqlStatement = string.Format("SELECT * FROM [{0}] LIMIT 1", (tableName ?? string.Empty).Replace("]", "]]"));

      List<DatabaseField> result = new List<DatabaseField>();

      using (IDbCommand command = connection.CreateCommand())
      {
        command.CommandText = sqlStatement;
        using (IDataReader dataReader = command.ExecuteReader())
        {
          // No Read call is made: each column's name, .NET type and provider type name come from
          // the reader's schema.
          for (int i = 0; i < dataReader.FieldCount; i++)
          {
            DatabaseField databaseField = new DatabaseField(
              dataReader.GetName(i),
              dataReader.GetFieldType(i), 
              dbTypeConverter.Convert(dataReader.GetDataTypeName(i)));

            result.Add(databaseField);
          }
        }
      }
      return result;
    }

    public void ExecuteCommand(string commandText, params DatabaseParameter[] parameters)
    {

      using (IDbCommand command = connection.CreateCommand())
      {
        command.CommandText = commandText;
        AddParametersToCommand(parameters, command);

        command.ExecuteNonQuery();
      }
    }

    public IEnumerable<T> ExecuteQuery<T>(string query, params DatabaseParameter[] parameters)
      where T : new()
    {
      // Rows are read fully into a list before returning, so the command and reader are already
      // disposed when the caller gets the results, unlike the iterator overloads below.
      List<T> list = new List<T>();
      using (IDbCommand command = connection.CreateCommand())
      {
        command.CommandText = query;
        AddParametersToCommand(parameters, command);
        using (IDataReader dataReader = command.ExecuteReader())
        {
          while (dataReader.Read())
          {
            T item = autoTransformer.Transform<T>(dataReader);
            list.Add(item);
          }
        }
      }

      return list;
    }

    /// <summary>
    /// Lazy iterator: nothing runs until enumeration starts, and the command and reader stay open
    /// until enumeration ends or the enumerator is disposed.
    /// </summary>
    public IEnumerable<TObject> ExecuteQuery<TObject>(
      string query,
      IEnumerable<DatabaseField> queryFields,
      Func<IDatabaseRow, TObject> dataRecordToObject,
      params DatabaseParameter[] parameters)
    {
      using (IDbCommand command = connection.CreateCommand())
      {
        command.CommandText = query;
        AddParametersToCommand(parameters, command);
        using (IDataReader dataReader = command.ExecuteReader())
        {
          while (dataReader.Read())
          {
            // The row wraps the live reader, so it is only valid inside the callback; its values
            // change once the reader advances.
            IDatabaseRow row = new DatabaseRow(dataReader, dbTypeConverter);
            yield return dataRecordToObject(row);
          }
        }
      }
    }

    /// <summary>
    /// Also lazy. Only column 0 is read, and each value goes through Convert.ChangeType: a long 5
    /// becomes int 5 when T is int, while a DBNull value makes the conversion to int throw.
    /// </summary>
    public IEnumerable<T> GetColumnValues<T>(string query, params DatabaseParameter[] parameters)
    {
      using (IDbCommand command = connection.CreateCommand())
      {
        command.CommandText = query;
        AddParametersToCommand(parameters, command);
        using (IDataReader dataReader = command.ExecuteReader())
        {
          while (dataReader.Read())
          {
            var value = dataReader.GetValue(0);
            yield return (T)Convert.ChangeType(value, typeof(T));
          }
        }
      }
    }

    public T ExecuteScalar<T>(string query, params DatabaseParameter[] parameters)
    {
      using (IDbCommand command = connection.CreateCommand())
      {
        command.CommandText = query;
        AddParametersToCommand(parameters, command);

        // ExecuteScalar gives the first column of the first row, or null when there is no row;
        // Convert.ChangeType of null to a value type such as int throws.
        var returnValue = command.ExecuteScalar();
        return (T)Convert.ChangeType(returnValue, typeof(T));
      }
    }

    public void Dispose()
    {
      connection.Dispose();
    }

    private static void AddParametersToCommand(IEnumerable<DatabaseParameter> parameters, IDbCommand command)
    {
      // Every command here is new, so the parameters are added afresh on each call; non-binary
      // parameters keep the provider's default DbType.
      foreach (DatabaseParameter parameter in parameters)
      {
        IDbDataParameter dataParameter = command.CreateParameter();
        dataParameter.ParameterName = parameter.Name;
        dataParameter.Value = parameter.Value;

        if (parameter.IsBinary)
        {
          dataParameter.DbType = DbType.Binary;
        }

        command.Parameters.Add(dataParameter);
      }
    }
  }
}
