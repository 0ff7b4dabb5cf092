/*
 * Wraps an Ixritec.SQLite parameter as an IDatabaseCommandParameter. A binary flag fixed at
 * construction decides whether it is treated as a blob parameter holding byte[] or a text
 * parameter holding a string, and the name is reported without leading '@' characters.
 */
using Ixritec.Sync.DataCommon.Database;
using Ixritec.SQLite.Parameters;

namespace Ixritec.Sync.CommonImplementations.SQLiteDatabase
{
  public class SQLiteDatabaseCommandParameter : IDatabaseCommandParameter
  {
    internal SQLiteDatabaseCommandParameter(SQLiteParameter parameter, bool isBinary)
    {
      Parameter = parameter;
      IsBinary = isBinary;
    }

    /// <summary>
    /// Internal so that SQLiteDatabaseCommand.AddParameter can add this exact parameter object to a
    /// command.
    /// </summary>
    internal SQLiteParameter Parameter { get; set; }

    public string Name
    {
      get
      {
        string name = Parameter.Name;
        if (Parameter.Name.StartsWith("@"))
        {
          // TrimStart removes every leading '@', so '@@id' gives 'id'.
          name = Parameter.Name.TrimStart('@');
        }

        return name;
      }
    }

    public object Value
    {
      get
      {
        if (IsBinary)
        {
          return ((SQLiteBlobParameter)Parameter).Value;
        }

        return ((SQLiteTextParameter)Parameter).Value;
      }
      set
      {
        // A non-binary value is stored as its ToString text, so assigning 7 reads back as '7'. A
        // binary value must be a byte[] or null.
        if (IsBinary)
        {
          ((SQLiteBlobParameter)Parameter).Value = (byte[])value;
        }
        else
        {
          ((SQLiteTextParameter)Parameter).Value = value == null ? null : value.ToString();
        }
      }
    }

    public bool IsBinary { get; private set; }
  }
}
