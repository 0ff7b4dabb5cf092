/*
 * Internal choice between Original and Separate, with Original as the zero default.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    enum CancellationRange
    {
        Original = 0,
        Separate = 1,
    }
}
