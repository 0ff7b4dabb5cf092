/*
 * Cdecl native callback receiving a context pointer, an argument count and an argument-array
 * pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void SQLiteCallback(IntPtr context, int nArgs, IntPtr argsptr);
}
