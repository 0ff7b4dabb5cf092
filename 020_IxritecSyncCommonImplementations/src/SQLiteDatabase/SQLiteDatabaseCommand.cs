/*
 * Adapts a command from the Ixritec.SQLite library to IDatabaseCommand. Parameters come in two
 * kinds, chosen by the binary flag: blob parameters hold byte[] and text parameters hold a string,
 * with non-binary values stored through ToString. AddParameter overwrites a parameter of the same
 * name in place, or else adds the parameter carried by the passed wrapper. Execution takes the
 * static lock shared with SQLiteDatabaseConnection.
 */
using System;
using System.Linq;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.SQLite;
using Ixritec.SQLite.Parameters;

namespace Ixritec.Sync.CommonImplementations.SQLiteDatabase
{
  public class SQLiteDatabaseCommand : IDatabaseCommand
  {
    private readonly SQLiteCommand dbCommand;
    /// <summary>
    /// Makes Dispose idempotent: a second call does not dispose the command again.
    /// </summary>
    private bool disposed;

    public SQLiteDatabaseCommand(SQLiteCommand dbCommand)
    {
      this.dbCommand = dbCommand;
    }

    public void Dispose()
    {
      if (!disposed)
      {
        dbCommand.Dispose();
        disposed = true;
      }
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
      get
      {
        return dbCommand.Parameters.Count;
      }
    }

    public IDatabaseCommandParameter GetParameter(int index)
    {
      SQLiteParameter sqLiteParameter = dbCommand.Parameters[index];
      // The binary flag is recovered from the parameter's runtime class.
      bool isBinary = sqLiteParameter is SQLiteBlobParameter;

      return new SQLiteDatabaseCommandParameter(sqLiteParameter, isBinary);
    }

    public void AddParameter(IDatabaseCommandParameter databaseCommandParameter)
    {
      // Names are matched with string.Equals, so the match is exact and case-sensitive.
      SQLiteParameter parameterToCheck = dbCommand.Parameters.FirstOrDefault(x => x.Name.Equals(databaseCommandParameter.Name));

      // An existing parameter is overwritten in place, keeping its stored kind: a blob takes the
      // byte array and any other parameter takes the value as text.
      SQLiteBlobParameter blobParameterToCheck = parameterToCheck as SQLiteBlobParameter;
      if (blobParameterToCheck != null)
      {
        blobParameterToCheck.Value = (byte[])databaseCommandParameter.Value;
      }
      else if (parameterToCheck != null)
      {
        ((SQLiteTextParameter)parameterToCheck).Value = databaseCommandParameter.Value == null
          ? null
          : databaseCommandParameter.Value.ToString();
      }
      else
      {
        // This branch requires the argument to be a SQLiteDatabaseCommandParameter: its Parameter
        // object is added itself, not copied, and any other IDatabaseCommandParameter makes the
        // cast throw.
        dbCommand.Parameters.Add(((SQLiteDatabaseCommandParameter)databaseCommandParameter).Parameter);
      }
    }

    public IDatabaseCommandParameter CreateParameter(DatabaseParameter databaseParameter)
    {
      if (databaseParameter.IsBinary)
      {
        // A binary value must be a byte[] or null; any other type makes the cast throw.
        SQLiteParameter parameter = new SQLiteBlobParameter(databaseParameter.Name, (byte[])databaseParameter.Value);

        return new SQLiteDatabaseCommandParameter(parameter, true);
      }

      {
        // Non-binary values are stored as text, so 42 becomes '42', while null stays null. The
        // parameter is not added to the command; pass the result to AddParameter.
        SQLiteParameter parameter = new SQLiteTextParameter(
          databaseParameter.Name,
          databaseParameter.Value == null ? null : databaseParameter.Value.ToString());

        return new SQLiteDatabaseCommandParameter(parameter, false);
      }
    }

    public void ExecuteNonQuery()
    {
      // Takes the same static lock that SQLiteDatabaseConnection holds around its queries and
      // commands, so commands from a transaction do not overlap those calls on other threads.
      lock (SQLiteDatabaseConnection.Lock)
      {
        dbCommand.ExecuteNonQuery();
      }
    }
  }
}
