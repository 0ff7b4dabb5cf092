/*
 * Cdecl native callback that receives only a context pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void SQLiteFinalCallback(IntPtr context);
}
