namespace Ixritec.BusinessLayer.Products
{
    public enum ProductSearchField  // Should correspond to the Core enum!
    {
        /// <summary>
        /// Values follow declaration order from 0, so reordering breaks the correspondence.
        /// </summary>
        Id,
        Name,
        LongName,
        PLUNumber,
        Barcode,
        CustomerProductCode,
        Note,
        ReservedText1,
        ReservedText2
    }
}
