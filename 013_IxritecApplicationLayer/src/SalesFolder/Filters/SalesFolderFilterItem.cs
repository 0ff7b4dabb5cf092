namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public enum SalesFolderFilterItemType
    {
        Category,
        LabelNode
    }

    /// <summary>
    /// Type tells consumers which concrete subclass an item is without casting.
    /// </summary>
    public abstract class SalesFolderFilterItem
    {
        public abstract SalesFolderFilterItemType Type { get; }
    }
}
