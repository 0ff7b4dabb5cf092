/*
 * Platform kinds; Windows is an alias sharing Win's numeric value.
 */
namespace Ixritec.ApplicationLayer.Core
{
    public enum PlatformType
    {
        AndroidPhone,
        AndroidTablet,
        iPad,
        iPhone,
        Net,
        Win,
        Unspecified,
        Windows = Win,
    }
}
