/*
 * Two internal generic delegates of identical shape; each takes a sequence of items and
 * asynchronously returns a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    internal delegate Task<string> KpiExceptionDelegate<T>(IEnumerable<T> items);
    internal delegate Task<string> KpiExceptionMacroActionDelegate<T>(IEnumerable<T> items);
}
