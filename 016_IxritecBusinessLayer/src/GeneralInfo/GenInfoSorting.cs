namespace Ixritec.BusinessLayer.GeneralInfo
{
    /// <summary>
    /// Descending and ascending pairs for group and description; Group, Position, OrderPosition
    /// and ModuleType sort ascending.
    /// </summary>
    public enum GenInfoSorting
    {
        GenInfoGroupDescending,
        GenInfoGroupAscending,
        GenInfoDescriptionDescending,
        GenInfoDescriptionAscending,
        Group,
        Position,
        OrderPosition,
        ModuleType,
    }
}
