/*
 * Logical field identifiers; GenInfo is the single member, value 0.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public enum LogicalFieldName
    {
        GenInfo
    }
}
