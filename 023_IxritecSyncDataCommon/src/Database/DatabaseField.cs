/*
 * Describes one table column by its name, CLR type and database field type, all set in the
 * constructor and read-only afterwards.
 */
using System;

namespace Ixritec.Sync.DataCommon.Database
{
    public class DatabaseField
    {
        public DatabaseField(string name, Type type, DbFieldType dbType)
        {
            Name = name;
            Type = type;
            DbType = dbType;
        }

        public string Name { get; private set; }

        public Type Type { get; private set; }

        public DbFieldType DbType { get; private set; }
    }
}
