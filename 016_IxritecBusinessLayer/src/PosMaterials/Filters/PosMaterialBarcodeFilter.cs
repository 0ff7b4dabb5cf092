/*
 * Builds a SQL filter fragment that limits a query's primary key to POSDetail rows matching one
 * barcode, through the product's barcodes or the row's own tag or serial number.
 */
namespace Ixritec.BusinessLayer.PosMaterials.Filters
{
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;

    internal class PosMaterialBarcodeFilter : Filter
    {
        /// <summary>
        /// The left join keeps details whose product has no barcode, so they can still match by tag
        /// or serial number.
        /// </summary>
        private const string ProductsWithBarcodeStatement = @"
        select POSDetail.PD_ID
          from POSDetail         
               left join ProdBarCode
                 on ProdBarCode.PRD_ID = POSDetail.PRD_ID
        where ProdBarCode.PRDBC_ID = @barcode
           or POSDetail.PD_TagNumber = @barcode
           or POSDetail.PD_SerialNumber = @barcode";

        internal PosMaterialBarcodeFilter(string barcode, string primaryKeyField) :
            base(
                $" and {primaryKeyField} in ({ProductsWithBarcodeStatement})",
                new DbStringParameter("barcode", barcode, true))
        {
        }
    }
}
