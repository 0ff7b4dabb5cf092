/*
 * Cdecl native callback with a user pointer, an int type, database and table pointers, and a
 * rowid.
 */
using System;
using System.Runtime.InteropServices;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void SQLiteUpdateCallback(IntPtr puser, int type, IntPtr database, IntPtr table, Int64 rowid);
}
