/*
 * Carries the values for one new order row into AddNewOrderRows: product, row type, package and
 * quantity come from the constructor, and the optional fields are set afterwards.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Discounts;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class EditableOrderItemCreatingData
    {
        /// <summary>
        /// The unit argument is stored as Package.
        /// </summary>
        public EditableOrderItemCreatingData(Product product, CodelistItem type, ProductPackage unit, decimal quantity)
        {
            Product = product;
            Type = type;
            Package = unit;
            Quantity = quantity;
        }

        public Product Product { get; set; }

        public CodelistItem Type { get; set; }

        public ProductPackage Package { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// Nullable fields stay null when not set.
        /// </summary>
        public decimal? DecimalReserved { get; set; }

        public int? IntegerReserved { get; set; }

        public DateTime? DeliveryDate { get; set; }

        public DiscountDefinition DiscountDefinition { get; set; }

        public decimal? DiscountValue { get; set; }
    }
}
