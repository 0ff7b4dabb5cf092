using System;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Groups
{
    /// <summary>
    /// A class for managing product groups.
    /// </summary>
    public class ProductGroup : Group
    {
        private readonly Lazy<ProductCollection> _productCollection;

        public ProductGroup(int groupId) : base(groupId)
        {
            _productCollection = new Lazy<ProductCollection>(() => new ProductCollection(groupId));
        }

        /// <summary>
        /// Returns all products of the group.
        /// </summary>
        public ProductCollection Products => _productCollection.Value;
    }
}
