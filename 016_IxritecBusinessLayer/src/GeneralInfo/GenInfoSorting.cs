namespace Ixritec.BusinessLayer.GeneralInfo
{
    /// <summary>
    /// Descending and ascending pairs for group and description.
    /// </summary>
    public enum GenInfoSorting
    {
        GenInfoGroupDescending,
        GenInfoGroupAscending,
        GenInfoDescriptionDescending,
        GenInfoDescriptionAscending,
    }
}
