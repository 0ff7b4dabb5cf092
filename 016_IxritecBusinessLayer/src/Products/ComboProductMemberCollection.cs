/*
 * Lists the member products of one combo product, keyed by PRD_ID and ordered by product name;
 * Load builds each item as a ComboProductMember of that parent.
 */
namespace Ixritec.BusinessLayer.Products
{
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

    public class ComboProductMemberCollection : BusinessObjectCollection<int, ComboProductMember>
    {
        /// <summary>
        /// The join to Product provides the key column and the name that the list sorts by.
        /// </summary>
        const string DataSourceStatement = @"
         ComboProductMember
         join Product
           on Product.PRD_ID = ComboProductMember.CPRD_MemberProductID";
        const string OnlyParentMemberStatement = @"
         and ComboProductMember.CPRD_ParentProductID = @parentProductID";

        Product _parentProduct;
        public ComboProductMemberCollection(Product parentProduct)
            : base("Product.PRD_ID as ProductId",
                   DataSourceStatement,
                   OnlyParentMemberStatement,
                   new DbIntParameter("parentProductID", parentProduct.ProductInternalId))
        {
            // Kept so Load can pass the parent to each member it builds, because
            // ComboProductMember reads its quantity and unit from the link to that parent.
            this._parentProduct = parentProduct;
            this.SetItemsOrder(new SortingDescription("Product.PRD_Name", SortingDirection.Ascending));
        }

        public ComboProductMember GetProductMember(int productInternalId)
        {
            return this.GetObjectByInternalId(productInternalId);
        }

        public ComboProductMember GetProductMemberAtIndex(int index)
        {
            return this.GetObjectAtIndex(index);
        }

        protected override ComboProductMember Load(int primaryKey)
        {
            return new ComboProductMember(this._parentProduct, primaryKey);
        }
    }
}
