/*
 * Loads a product's barcodes from ProdBarCode. ProductBarcodeCollection is bound to one product
 * id, and each key it yields is turned into a ProductBarcode by Load, which runs one query per
 * barcode to fill Barcode and Unit.
 */
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductBarcode
    {
        /// <summary>
        /// Looks the barcode up by both product id and barcode id, so a barcode id that belongs to
        /// another product is not found; when no row matches, RecordNotFoundException is thrown.
        /// </summary>
        internal ProductBarcode(int productInternalId, string barcodeId)
        {
            const string sqlStatement = @"
         select PRDBC_Unit as Unit,
                PRDBC_Id as Barcode    
         from ProdBarCode
         where PRD_ID = @productId
           and PRDBC_ID = @barcodeId";

            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(sqlStatement, true,
                new DbIntParameter("productId", productInternalId),
                new DbStringParameter("barcodeId", barcodeId)))
            {
                if (reader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(reader);
            }
        }

        public string Barcode { get; internal set; }

        public string Unit { get; internal set; }


        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            Barcode = dataReaderRow.GetStringValue("Barcode");
            Unit = dataReaderRow.GetStringValue("Unit");

        }
    }

    public class ProductBarcodeCollection : BusinessObjectCollection<string, ProductBarcode>
    {
        /// <summary>
        /// Kept so that Load can pass the same product id to each item it builds.
        /// </summary>
        private readonly int _productInternalId;

        internal ProductBarcodeCollection(int productInternalId)
            : base("PRDBC_ID", "ProdBarCode", " AND PRD_ID = @prd_id", new DbIntParameter("prd_id", productInternalId))
        {
            _productInternalId = productInternalId;
        }

        public ProductBarcode GetBarcode(int index)
        {
            return GetObjectAtIndex(index);
        }

        public ProductBarcode GetBarcodeByInternalId(string barcodeInternalId)
        {
            return GetObjectByInternalId(barcodeInternalId);
        }

        protected override ProductBarcode Load(string primaryKey)
        {
            return new ProductBarcode(_productInternalId, primaryKey);
        }
    }
}
