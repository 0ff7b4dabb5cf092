/*
 * Base for the history check result; IsCompliant picks the subtype.
 */
namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal abstract class HistoricalPasswordInfo
    {
        internal abstract bool IsCompliant { get; }
    }
}
