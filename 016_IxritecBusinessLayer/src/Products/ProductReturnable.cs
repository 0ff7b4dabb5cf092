/*
 * Represents a returnable item attached to a product. The base Product is built from the
 * returnable's own id, and the ProductReturnable link row adds how many of that returnable go with
 * the product. A missing link row raises RecordNotFoundException.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductReturnable : Product
    {
        private const string ProductReturnableStatement = @"
         select ProductReturnable.PR_ProductID as ProductInternalId,
                ProductReturnable.PR_ReturnableID as ReturnableInternalId,
                ProductReturnable.PR_ProductQty as Qty
         from ProductReturnable
         where ProductReturnable.PR_ProductID = @prdId
           and ProductReturnable.PR_ReturnableID = @returnableId";

        /// <summary>
        /// The base constructor receives the returnable's id, not the owning product's id, so the
        /// inherited members describe the returnable; productInternalId only selects the link row.
        /// </summary>
        internal ProductReturnable(int productInternalId, int returnableInternalId) : base(returnableInternalId)
        {
            var database = DatabaseContext.Current.Database;
            using (var dataReaderRow = database.ExecuteQueryTopOne(ProductReturnableStatement, true, new DbIntParameter("prdId", productInternalId), new DbIntParameter("returnableId", returnableInternalId)))
            {
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        public int Quantity { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null quantity column reads as 0.
            Quantity = dataReaderRow.GetIntValue("Qty").GetValueOrDefault();
        }
    }
}
