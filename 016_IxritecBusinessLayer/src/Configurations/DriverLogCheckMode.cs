/*
 * Internal severity for driver log checks, where Error is zero and therefore the default.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    enum DriverLogCheckMode
    {
        Error = 0,
        Warning = 1,
    }
}
