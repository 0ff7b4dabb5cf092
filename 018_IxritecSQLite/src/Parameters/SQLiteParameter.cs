/*
 * Base for statement parameters: each subclass reports its column type and binds its own value
 * into a prepared statement at the slot recorded in SQLiteIndex.
 */
using System;
using Ixritec.SQLite.Core;

namespace Ixritec.SQLite.Parameters
{
    public abstract class SQLiteParameter
    {
        public abstract SQLiteColumnType Type { get; }
        internal abstract void Bind(IntPtr db, IntPtr stmt, int index);
        protected SQLiteParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        internal int SQLiteIndex { get; set; }
        internal bool RequiresRebind { get; set; }
    }
}
