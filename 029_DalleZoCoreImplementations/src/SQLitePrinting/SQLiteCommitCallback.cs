/*
 * Cdecl native callback taking one user pointer and returning an int.
 */
using System;
using System.Runtime.InteropServices;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int SQLiteCommitCallback(IntPtr puser);
}
