/*
 * Cdecl native callback that receives one user pointer and returns nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void SQLiteRollbackCallback(IntPtr puser);
}
