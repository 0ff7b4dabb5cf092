/*
 * Represents a product as a member of a combo product. The base Product constructor loads the
 * member itself. The constructor then reads how many of it the parent combo holds, and in which
 * unit, from the ComboProductMember link row. If no link row joins the two products, it throws
 * RecordNotFoundException.
 */
namespace Ixritec.BusinessLayer.Products {
	using System;
	using Ixritec.BusinessLayer.Infrastructure;
	using Ixritec.BusinessLayer.Infrastructure.Database;
	using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

	public class ComboProductMember : Product {

		private const string SqlStatement = @"
         select ComboProductMember.CPRD_QTY as Qty,
                ComboProductMember.CPRD_Unit as UnitName
           from ComboProductMember as ComboProductMember
          where ComboProductMember.CPRD_ParentProductID = @parentProductId
            and ComboProductMember.CPRD_MemberProductID = @memberProductId";

		private Lazy<ProductPackage> _productPackage;

		public ComboProductMember(Product parentProduct, int productInternalId)
			: base(productInternalId) {
			using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SqlStatement, true,
										new DbIntParameter("parentProductId", parentProduct.ProductInternalId),
										new DbIntParameter("memberProductId", productInternalId))) {
				if (dataReaderRow == null) {
					throw new RecordNotFoundException();
				}

				this.FillFieldsFromDataReader(dataReaderRow);
			}
		}

		public decimal Quantity { get; private set; }

		public ProductPackage Unit {
			get {
				return this._productPackage.Value;
			}
		}
		private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow) {
			// A null quantity becomes 0.
			this.Quantity = dataReaderRow.GetDecimalValue("Qty").GetValueOrDefault();
			string productUnitId = dataReaderRow.GetStringValue("UnitName", true);
			// The unit is resolved lazily by name through GetPackage; a null unit name gives a
			// null Unit and no lookup.
			this._productPackage = new Lazy<ProductPackage>(
				() => {
					if (productUnitId == null) {
						return null;
					}

					return this.GetPackage(productUnitId);
				});
		}
	}
}
