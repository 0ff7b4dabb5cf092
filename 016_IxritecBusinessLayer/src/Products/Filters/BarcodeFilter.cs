namespace Ixritec.BusinessLayer.Products.Filters
{
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;

    /// <summary>
    /// Represents the instance that allows to filter product by their associated barcode.
    /// </summary>
    internal class BarcodeFilter : Filter
    {
         private const string ProductsWithBarcodeStatement = @"
        select Product.PRD_ID
          from Product         
               join ProdBarCode
                 on ProdBarCode.PRD_ID = Product.PRD_ID
        where ProdBarCode.PRDBC_ID = @barcode";

        /// <summary>
        /// Creates new instance of BarcodeFilter class.
        /// </summary>
        /// <param name="barcode">Represents the barcode used to filter the products.</param>
        internal BarcodeFilter(string barcode, string primaryKeyField) : base(
            $@" and {primaryKeyField} in (
        select Product.PRD_ID
          from Product         
               join ProdBarCode
                 on ProdBarCode.PRD_ID = Product.PRD_ID
        where ProdBarCode.PRDBC_ID = @barcode)",
            new DbStringParameter("barcode", barcode, true))
        {
        }
    }
}
