/*
 * Severity of a validation result: Error (0, the default) or Warning (1).
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
    public enum ValidationResultType
    {
        Error = 0,
        Warning = 1,
    }
}
