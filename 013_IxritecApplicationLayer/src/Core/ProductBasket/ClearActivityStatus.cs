/*
 * Internal state of a clear activity: paused or finished.
 */
namespace Ixritec.ApplicationLayer.Core.ProductBasket
{
    internal enum ClearActivityStatus
    {
        Paused,
        Finished
    }
}
