/*
 * Options on an add conflict: skip, add anyway, or convert units.
 */
namespace Ixritec.ApplicationLayer.Core.ProductBasket
{
    public enum WayOfSolvingConflict
    {
        Skip,
        AddAnyway,
        ConvertToOriginalUnit,
        ConvertToAddedUnit
    }
}
