/*
 * Carries a discount's extra product codelist restrictions for one sales team. Discount keeps a
 * list of these, picks the entry whose sales team matches the product's, and then calls
 * HasProductValidSTCodelist on it. Discount.IsDiscountDirectlyForProduct also reads all twelve
 * slots, and only an entry with every slot unset allows matching through a reference product.
 */
using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts
{
    internal class DiscountSTData
    {
        internal DiscountSTData(int salesTeamInternalId)
        {
            SalesTeamInternalId = salesTeamInternalId;
        }

        /// <summary>
        /// Set only through the constructor and never changed afterwards.
        /// </summary>
        internal int SalesTeamInternalId { get; }
        internal int? ProductSTCodelist1 { get; set; }
        internal int? ProductSTCodelist2 { get; set; }
        internal int? ProductSTCodelist3 { get; set; }
        internal int? ProductSTCodelist4 { get; set; }
        internal int? ProductSTCodelist5 { get; set; }
        internal int? ProductSTCodelist6 { get; set; }
        internal int? ProductSTCodelist7 { get; set; }
        internal int? ProductSTCodelist8 { get; set; }
        internal int? ProductSTCodelist9 { get; set; }
        internal int? ProductSTCodelist10 { get; set; }
        internal int? ProductSTCodelist11 { get; set; }
        internal int? ProductSTCodelist12 { get; set; }

        /// <summary>
        /// Each sales-team codelist that is set must equal the product's value in the same slot;
        /// unset slots are ignored, and once a slot fails the later slots are not compared. E.g.
        /// with only ProductSTCodelist2 = 4, a product whose second slot is 4 passes, and one with
        /// 5 or null there fails.
        /// </summary>
        internal bool HasProductValidSTCodelist(Product product)
        {
            var isValid = SalesTeamInternalId.Equals(product.SalesTeamInternalId);
            if (ProductSTCodelist1.HasValue)
            {
                isValid = ProductSTCodelist1.Equals(product.ProductSTCodelist1);
            }
            if (isValid) 
            {
                if (ProductSTCodelist2.HasValue)
                {
                    isValid = ProductSTCodelist2.Equals(product.ProductSTCodelist2);
                }
            }
            if (isValid) 
            {
                if (ProductSTCodelist3.HasValue)
                {
                    isValid = ProductSTCodelist3.Equals(product.ProductSTCodelist3);
                }
            }
            if (isValid) 
            {
                if (ProductSTCodelist4.HasValue)
                {
                    isValid = ProductSTCodelist4.Equals(product.ProductSTCodelist4);
                }
            }
            if (isValid) 
            {
                if (ProductSTCodelist5.HasValue)
                {
                    isValid = ProductSTCodelist5.Equals(product.ProductSTCodelist5);
                }
            }
            if (isValid) 
            {
                if (ProductSTCodelist6.HasValue)
                {
                    isValid = ProductSTCodelist6.Equals(product.ProductSTCodelist6);
                }
            }
            if (isValid) 
            {
                if (ProductSTCodelist7.HasValue)
                {
                    isValid = ProductSTCodelist7.Equals(product.ProductSTCodelist7);
                }
            }
            if (isValid) 
            {
                if (ProductSTCodelist8.HasValue)
                {
                    isValid = ProductSTCodelist8.Equals(product.ProductSTCodelist8);
                }
            }
            if (isValid) 
            {
                if (ProductSTCodelist9.HasValue)
                {
                    isValid = ProductSTCodelist9.Equals(product.ProductSTCodelist9);
                }
            }
            if (isValid) 
            {
                if (ProductSTCodelist10.HasValue)
                {
                    isValid = ProductSTCodelist10.Equals(product.ProductSTCodelist10);
                }
            }
            if (isValid) 
            {
                if (ProductSTCodelist11.HasValue)
                {
                    isValid = ProductSTCodelist11.Equals(product.ProductSTCodelist11);
                }
            }
            if (isValid) 
            {
                if (ProductSTCodelist12.HasValue)
                {
                    isValid = ProductSTCodelist12.Equals(product.ProductSTCodelist12);
                }
            }
            return isValid;
        }
    }
}
