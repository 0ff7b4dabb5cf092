/*
 * Loads one packaging unit of a product from ProdPackU, either by its package id or by its name,
 * and exposes its quantity, name, dimensions, volume and weights. Both constructors run a
 * single-row query and share FillFieldsFromDataReader. A lookup by id requires the row and throws
 * RecordNotFoundException when it is missing. A lookup by name accepts a missing row and reports
 * it through IsEmpty, so callers of that constructor must check IsEmpty before trusting the
 * values.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductPackage
    {
        private const string ProductPackageIdStatement = @"
         select ProdPackU.PRD_ID as ProductInternalId,
                ProdPackU.PPU_ID as ProductPackageInternalId,
                ProdPackU.PPU_Name as Name,
                ProdPackU.PPU_Qty as Qty,
                ProdPackU.PPU_Height as Height,
                ProdPackU.PPU_Width as Width,
                ProdPackU.PPU_Depth as Depth,
                ProdPackU.PPU_Volume as Volume,
                ProdPackU.PPU_GWeight as Gweight,
                ProdPackU.PPU_NWeight as Nweight
         from ProdPackU
         where ProdPackU.PRD_ID = @prdId
           and ProdPackU.PPU_ID = @ppuId";

        /// <summary>
        /// Uses the same column list as the id query so that one fill method serves both; only the
        /// match differs, on PPU_Name.
        /// </summary>
        private const string ProductPackageNameStatement = @"
         select ProdPackU.PRD_ID as ProductInternalId,
                ProdPackU.PPU_ID as ProductPackageInternalId,
                ProdPackU.PPU_Name as Name,
                ProdPackU.PPU_Qty as Qty,
                ProdPackU.PPU_Height as Height,
                ProdPackU.PPU_Width as Width,
                ProdPackU.PPU_Depth as Depth,
                ProdPackU.PPU_Volume as Volume,
                ProdPackU.PPU_GWeight as Gweight,
                ProdPackU.PPU_NWeight as Nweight
         from ProdPackU
         where ProdPackU.PRD_ID = @prdId
           and ProdPackU.PPU_Name = @ppuName";

        internal ProductPackage(int productInternalId, int productPackageInternalId)
        {
            var database = DatabaseContext.Current.Database;
            // A package loaded by id is never empty: either the row is found or the constructor
            // throws.
            IsEmpty = false;
            using (var dataReaderRow = database.ExecuteQueryTopOne(ProductPackageIdStatement, true, new DbIntParameter("prdId", productInternalId), new DbIntParameter("ppuId", productPackageInternalId)))
            {
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        internal ProductPackage(int productInternalId, string productPackageName)
        {
            var database = DatabaseContext.Current.Database;
            // A null name skips the query entirely and marks the package empty. All values then
            // keep their defaults: 0 for the id and Qty, null for the rest.
            IsEmpty = productPackageName == null;
            if (IsEmpty == false)
            {
                using (var dataReaderRow = database.ExecuteQueryTopOne(ProductPackageNameStatement, true, new DbIntParameter("prdId", productInternalId), new DbStringParameter("ppuName", productPackageName, true)))
                {
                    if (dataReaderRow == null)
                        IsEmpty = true;
                    else
                        FillFieldsFromDataReader(dataReaderRow);
                    // Also catches a found row whose name column reads as null, so after a lookup
                    // by name IsEmpty is true whenever Name is null.
                    if (Name == null)
                        IsEmpty = true;
                }
            }
        }

        public int ProductPackageInternalId { get; internal set; }
        public int Qty { get; internal set; }
        public string Name { get; internal set; }
        public decimal? Gweight { get; internal set; }
        public decimal? Nweight { get; internal set; }
        public decimal? Volume { get; internal set; }
        public decimal? Depth { get; internal set; }
        public decimal? Width { get; internal set; }
        public decimal? Height { get; internal set; }
        /// <summary>
        /// Set only by the constructors; it is internal, so only code in this assembly can test
        /// whether a name lookup found anything.
        /// </summary>
        internal bool IsEmpty { get; set; }


        /// <summary>
        /// The id and Qty fall back to 0 when their columns come back null, while the size and
        /// weight values stay nullable.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            ProductPackageInternalId = dataReaderRow.GetIntValue("ProductPackageInternalId").GetValueOrDefault();
            Name = dataReaderRow.GetStringValue("Name", true);
            Qty = dataReaderRow.GetIntValue("Qty").GetValueOrDefault();
            Height = dataReaderRow.GetDecimalValue("Height");
            Width = dataReaderRow.GetDecimalValue("Width");
            Depth = dataReaderRow.GetDecimalValue("Depth");
            Volume = dataReaderRow.GetDecimalValue("Volume");
            Gweight = dataReaderRow.GetDecimalValue("Gweight");
            Nweight = dataReaderRow.GetDecimalValue("Nweight");
        }
    }
}
