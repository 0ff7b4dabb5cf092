namespace Ixritec.ApplicationLayer.BookingSheets.Configurations.ProductAdditionalInfo
{
    using System.Collections.Generic;

    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Products;
    using Ixritec.BusinessLayer.SalesTeams;

    /// <summary>
    /// The product additional information type product real id.
    /// </summary>
    internal class ProductRealIdType : BookingSheetProductInformationType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductRealIdType"/> class.
        /// </summary>
        public ProductRealIdType()
            : base("ProductId")
        {
        }

        /// <summary>
        /// The get product information.
        /// </summary>
        /// <param name="product">
        /// The product.
        /// </param>
        /// <param name="customer">
        /// The customer.
        /// </param>
        /// <param name="salesTeam">
        /// The sales team.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{T}"/>.
        /// </returns>
        internal override IEnumerable<BuildInBookingSheetProductInformation> GetProductInformation(Product product, Customer customer, SalesTeam salesTeam)
        {
            // The base constructor registers this type under the key "ProductId", which need not
            // match the enum name used here.
            var connectedUserProductInformationItems = new List<BuildInBookingSheetProductInformation>();

            // A null product yields a null id rather than an exception, so the sheet still gets
            // one ProductRealId entry.
            var productRealId = product?.Id;

            // Exactly one item is always returned, even when the product is null; callers can rely
            // on a single-element sequence.
            connectedUserProductInformationItems.Add(new BuildInBookingSheetProductInformation(BuildInBookingSheetProductInformationType.ProductRealId, null, productRealId));

            return connectedUserProductInformationItems;
        }
    }
}
