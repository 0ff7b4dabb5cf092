/*
 * Adapts an ADO.NET IDbCommand to IDatabaseCommand by forwarding command text, parameters,
 * execution and disposal to the wrapped command. Parameters are made by the wrapped command's own
 * CreateParameter, so they suit its provider, and are handed back wrapped in
 * DatabaseCommandParameter.
 */
using System.Data;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.CommonImplementations.Database
{
  using DbType = System.Data.DbType;

  public class DatabaseCommand : IDatabaseCommand
  {
    /// <summary>
    /// Owned by this wrapper: Dispose disposes it.
    /// </summary>
    private readonly IDbCommand dbCommand;

    public DatabaseCommand(IDbCommand dbCommand)
    {
      this.dbCommand = dbCommand;
    }

    public void Dispose()
    {
      dbCommand.Dispose();
    }

    public string CommandText
    {
      get
      {
        return dbCommand.CommandText;
      }
      set
      {
        dbCommand.CommandText = value;
      }
    }

    public int ParameterCount
    {
      get { return dbCommand.Parameters.Count; }
    }

    public IDatabaseCommandParameter GetParameter(int index)
    {
      // The cast is needed because IDbCommand.Parameters is a non-generic collection; each call
      // returns a new wrapper, but every wrapper reads and writes the same underlying parameter.
      IDataParameter dataParameter = (IDataParameter)dbCommand.Parameters[index];

      return new DatabaseCommandParameter(dataParameter);
    }

    public void AddParameter(IDatabaseCommandParameter databaseCommandParameter)
    {
      // Name and value are copied into a fresh provider parameter instead of adding the argument
      // itself, so later assignments to the argument's Name or Value do not reach the command.
      IDbDataParameter dataParameter = dbCommand.CreateParameter();
      dataParameter.ParameterName = databaseCommandParameter.Name;
      dataParameter.Value = databaseCommandParameter.Value;

      // Only the binary case sets DbType; other values keep the provider's default type, unlike
      // CreateParameter, which sets String.
      if (databaseCommandParameter.IsBinary)
      {
        dataParameter.DbType = DbType.Binary;
      }

      dbCommand.Parameters.Add(dataParameter);
    }

    public IDatabaseCommandParameter CreateParameter(DatabaseParameter databaseParameter)
    {
      IDbDataParameter dataParameter = dbCommand.CreateParameter();
      dataParameter.ParameterName = databaseParameter.Name;
      dataParameter.Value = databaseParameter.Value;

      // Every non-binary parameter is typed String here. The new parameter is not added to the
      // command; the caller passes it to AddParameter for that.
      var dbType = DbType.String;
      if (databaseParameter.IsBinary)
      {
        dbType = DbType.Binary;
      }

      dataParameter.DbType = dbType;

      return new DatabaseCommandParameter(dataParameter);
    }

    public void ExecuteNonQuery()
    {
      dbCommand.ExecuteNonQuery();
    }
  }
}
