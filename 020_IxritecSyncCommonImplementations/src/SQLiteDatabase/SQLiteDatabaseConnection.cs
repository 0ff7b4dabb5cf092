/*
 * Implements IDatabaseConnection over an Ixritec.SQLite connection, opening it on construction and
 * applying a key when one is given. Each query, command, schema read and Dispose runs while
 * holding the static Lock, which SQLiteDatabaseCommand also takes, so these calls are serialized
 * across threads. ExecuteCommand, ExecuteQuery<T>, ExecuteScalar and GetColumnValues reuse one
 * cached command per distinct SQL text and refresh its parameter values on reuse. The callback
 * ExecuteQuery overload and GetTableSchema build a fresh command on each call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataCommon.Database.Transaction;
using Ixritec.SQLite;
using Ixritec.SQLite.Parameters;


namespace Ixritec.Sync.CommonImplementations.SQLiteDatabase
{
  public class SQLiteDatabaseConnection : IDatabaseConnection
  {
    private const string PragmaStatement = "PRAGMA table_info('{0}')";
    private readonly SQLiteDataTypeConverter sqLiteDataTypeConverter;
    private readonly SQLiteConnection sqliteConnection;
    /// <summary>
    /// Keeps the connection from being disposed twice; the command cache is still cleared on every
    /// Dispose call.
    /// </summary>
    private bool isDisposed;

    public SQLiteDatabaseConnection(SQLiteConnection sqliteConnection, string key)
    {
      this.sqliteConnection = sqliteConnection;

      // The connection is opened here, before any key is applied. A null, empty or whitespace key
      // skips the Key call.
      sqliteConnection.Open();

      if (!string.IsNullOrWhiteSpace(key))
      {
        sqliteConnection.Key(key);
      }

      sqLiteDataTypeConverter = new SQLiteDataTypeConverter();
    }

    static SQLiteDatabaseConnection()
    {
      // Static initialisation gives every instance one shared lock object. The setter is public,
      // so replacing the object changes the lock that later calls take, while calls already inside
      // keep the old one.
      SQLiteDatabaseConnection.Lock = new object();
    }

    public static object Lock { get; set; }

    public IDatabaseTransaction BeginTransaction()
    {
      // The wrapper begins the transaction in its constructor; this call itself does not take the
      // Lock.
      return new SQLiteDatabaseTransaction(sqliteConnection);
    }
    
    public void Dispose()
    {
      lock (SQLiteDatabaseConnection.Lock)
      {
        // Cached commands are disposed before the connection that created them.
        foreach (SQLiteCommand command in commandCache.Values)
        {
          command.Dispose();
        }

        commandCache.Clear();

        if (!isDisposed)
        {
          sqliteConnection.Dispose();
          isDisposed = true;
        }
      }
    }

    public void ExecuteCommand(string commandText, params DatabaseParameter[] parameters)
    {
      lock (SQLiteDatabaseConnection.Lock)
      {
        // A call that repeats an earlier SQL text must pass parameters with the same names and
        // binary flags as the first call, because a cached command only gets new values for the
        // parameters it already has.
        SQLiteCommand commandToExecute = GetCommandToExecute(commandText, parameters);
        commandToExecute.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Lazy iterator: the Lock is taken on the first MoveNext and held until enumeration ends or
    /// the enumerator is disposed, and calls on other threads wait meanwhile.
    /// </summary>
    public IEnumerable<T> ExecuteQuery<T>(string query, params DatabaseParameter[] parameters)
      where T : new()
    {
      lock (SQLiteDatabaseConnection.Lock)
      {
        SQLiteCommand commandToExecute = GetCommandToExecute(query, parameters);
        using (SQLiteDataReader dataReader = commandToExecute.ExecuteQuery())
        {
          while (dataReader.Read())
          {
            // Each row produces a new T, filled by matching column names to public properties of
            // T.
            T objectToFill = new T();

            FillObjectFromDataReader(objectToFill, dataReader);
            yield return objectToFill;
          }
        }
      }
    }

    public IEnumerable<TObject> ExecuteQuery<TObject>(
      string query,
      IEnumerable<DatabaseField> queryFields,
      Func<IDatabaseRow, TObject> dataRecordToObject,
      params DatabaseParameter[] parameters)
    {
      lock (SQLiteDatabaseConnection.Lock)
      {
        using (SQLiteCommand command = sqliteConnection.CreateCommand())
        {
          command.CommandText = query;
          AddParametersToCommand(command, parameters);
          using (SQLiteDataReader dataReader = command.ExecuteQuery())
          {
            while (dataReader.Read())
            {
              // The row reads the live reader and looks up column types in queryFields by name, so
              // queryFields must include every column whose type the callback asks for.
              IDatabaseRow row = new SQLiteDatabaseRow(dataReader, queryFields);
              yield return dataRecordToObject(row);
            }
          }
        }
      }
    }

    public T ExecuteScalar<T>(string query, params DatabaseParameter[] parameters)
    {
      lock (SQLiteDatabaseConnection.Lock)
      {
        // With no row, default(T) is returned, such as 0 for int. Otherwise the first column's
        // value is cast to T with no conversion, so its runtime type must already be T;
        // DatabaseConnection uses Convert.ChangeType instead.
        T returnValue = default(T);
        SQLiteCommand commandToExecute = GetCommandToExecute(query, parameters);
        using (SQLiteDataReader dataReader = commandToExecute.ExecuteQuery())
        {
          if (dataReader.Read())
            returnValue = (T)dataReader[0];
        }

        return returnValue;
      }
    }

    /// <summary>
    /// Applies the same direct cast as ExecuteScalar to column 0 of each row, lazily and under the
    /// Lock.
    /// </summary>
    public IEnumerable<T> GetColumnValues<T>(string query, params DatabaseParameter[] parameters)
    {
      lock (SQLiteDatabaseConnection.Lock)
      {
        SQLiteCommand commandToExecute = GetCommandToExecute(query, parameters);

        using (SQLiteDataReader dataReader = commandToExecute.ExecuteQuery())
        {
          while (dataReader.Read()) yield return (T)dataReader[0];
        }
      }
    }
    
    public IEnumerable<DatabaseField> GetTableSchema(string tableName)
    {
      lock (SQLiteDatabaseConnection.Lock)
      {
        var result = new List<DatabaseField>();
        using (SQLiteCommand command = sqliteConnection.CreateCommand())
        {
          // The table name is placed inside quotes with each ' doubled, so it's becomes 'it''s'; a
          // null name becomes an empty one.
          command.CommandText = string.Format(PragmaStatement, (tableName ?? string.Empty).Replace("'", "''"));
          command.Parameters.Add(new SQLiteTextParameter("tableName", tableName));
          using (SQLiteDataReader dataReader = command.ExecuteQuery())
          {
            while (dataReader.Read())
            {
              result.Add(
                new DatabaseField(
                  dataReader.GetText(1),
                  sqLiteDataTypeConverter.Convert(dataReader.GetText(2)),
                  sqLiteDataTypeConverter.ConvertToDbType(dataReader.GetText(2))));
            }
          }
        }

        return result;
      }
    }

    private void AddParametersToCommand(SQLiteCommand command, IEnumerable<DatabaseParameter> parameters)
    {
      foreach (DatabaseParameter parameter in parameters)
      {
        SQLiteParameter sqliteParameter;
        if (parameter.IsBinary)
        {
          // The leading '@' is removed here, and SetNewValuesForParameters applies the same trim
          // when it looks parameters up, so '@id' and 'id' address one parameter.
          sqliteParameter = new SQLiteBlobParameter(parameter.Name.TrimStart('@'), (byte[])parameter.Value);
        }
        else
        {
          sqliteParameter = new SQLiteTextParameter(parameter.Name.TrimStart('@'), parameter.Value == null ? null : parameter.Value.ToString());
        }
        command.Parameters.Add(sqliteParameter);
      }
    }

    /// <summary>
    /// Keyed by the exact SQL text. It grows by one command per distinct text and is emptied only
    /// by Dispose; the commands in it are owned by this object.
    /// </summary>
    private readonly Dictionary<string, SQLiteCommand> commandCache = new Dictionary<string, SQLiteCommand>();

    private void FillObjectFromDataReader<T>(T objectToFill, SQLiteDataReader dataReader)
    {
      // Every result column needs a public property of the same name on T. Each value is converted
      // with Convert.ChangeType, so a long 3 can fill an int property.
      for (int i = 0; i < dataReader.FiledCount; i++)
      {
        string fieldName = dataReader.GetName(i);
        PropertyInfo propertyInfo = typeof(T).GetRuntimeProperty(fieldName);


        propertyInfo.SetValue(objectToFill, Convert.ChangeType(dataReader[i], propertyInfo.PropertyType));
      }
    }

    private SQLiteCommand GetCommandToExecute(string commandText, DatabaseParameter[] parameters)
    {
      SQLiteCommand commandToExecute;
      // A cache hit only updates values; the command keeps the parameter set created on the first
      // call.
      if (commandCache.ContainsKey(commandText))
      {
        commandToExecute = commandCache[commandText];
        SetNewValuesForParameters(parameters, commandToExecute);
      }
      else
      {
        // A cache miss creates, parameterises and caches a command, which then lives until
        // Dispose.
        commandToExecute = sqliteConnection.CreateCommand();
        commandToExecute.CommandText = commandText;
        AddParametersToCommand(commandToExecute, parameters);
        commandCache.Add(commandText, commandToExecute);
      }

      return commandToExecute;
    }

    private static void SetNewValuesForParameters(DatabaseParameter[] parameters, SQLiteCommand commandToExecute)
    {
      foreach (DatabaseParameter parameter in parameters)
      {
        if (parameter.IsBinary)
        {
          // The parameter kind must match the first call: a name first bound as text and now
          // marked binary makes this cast throw.
          var sqlParameter = ((SQLiteBlobParameter)commandToExecute.Parameters[parameter.Name.TrimStart('@')]);
          sqlParameter.Value = (byte[])parameter.Value;
        }
        else
        {
          var sqlParameter = (SQLiteTextParameter)commandToExecute.Parameters[parameter.Name.TrimStart('@')];
          sqlParameter.Value = parameter.Value == null ? null : parameter.Value.ToString();
        }
      }
    }
  }
}
