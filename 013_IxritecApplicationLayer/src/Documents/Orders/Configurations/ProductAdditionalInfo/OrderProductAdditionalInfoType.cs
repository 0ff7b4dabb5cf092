/*
 * Registry of built-in additional info types. The static constructor creates one shared instance
 * of each kind and registers it. Parse resolves a configured identifier to one of those instances
 * for the current order mode and stores the configuration's properties on it. Each kind then
 * builds its entries asynchronously from an order product and draft. Because the instances are
 * shared, the properties stored by Parse are the ones every later GetProductAdditionalInfoAsync
 * call on that kind attaches to its entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal abstract class OrderProductAdditionalInfoType : NamedInstance<OrderProductAdditionalInfoType>
    {
        /// <summary>
        /// Runs once before the type is first used, so Instances and Parse see all eleven kinds.
        /// Registration order is the order in which Instances enumerates and Parse searches.
        /// </summary>
        static OrderProductAdditionalInfoType()
        {
            ProductAvailabilityType = new ProductAvailabilityType();
            ProductIntegerReservedType = new ProductIntegerReservedType();
            ProductDecimalReserved2Type = new ProductDecimalReserved2Type();
            ProductDecimalReservedType = new ProductDecimalReservedType();
            ProductIntegerReserved2Type = new ProductIntegerReserved2Type();
            ProductTextReserved2Type = new ProductTextReserved2Type();
            ProductTextReservedType = new ProductTextReservedType();
            WholesalerListingRecommendedRetailPriceType = new WholesalerListingRecommendedRetailPriceType();
            CustomerListingRecommendedRetailPriceType = new CustomerListingRecommendedRetailPriceType();
            DirectWarehouseProductAvailabilityAdditionalInfoType = new DirectWarehouseProductAvailabilityAdditionalInfoType();
            HistoricalOrderedQuantitiesAdditionalInfoType = new HistoricalOrderedQuantitiesAdditionalInfoType();

            PossibleInstances.Add(ProductAvailabilityType);
            PossibleInstances.Add(ProductIntegerReservedType);
            PossibleInstances.Add(ProductDecimalReserved2Type);
            PossibleInstances.Add(ProductDecimalReservedType);
            PossibleInstances.Add(ProductIntegerReserved2Type);
            PossibleInstances.Add(ProductTextReserved2Type);
            PossibleInstances.Add(ProductTextReservedType);
            PossibleInstances.Add(WholesalerListingRecommendedRetailPriceType);
            PossibleInstances.Add(CustomerListingRecommendedRetailPriceType);
            PossibleInstances.Add(DirectWarehouseProductAvailabilityAdditionalInfoType);
            PossibleInstances.Add(HistoricalOrderedQuantitiesAdditionalInfoType);
        }

        protected OrderProductAdditionalInfoType(string name) : base(name)
        {

        }

        /// <summary>
        /// These static fields only hold the instances for registration; nothing else in this class
        /// reads them.
        /// </summary>
        private static readonly ProductAvailabilityType ProductAvailabilityType;
        
        private static readonly ProductIntegerReservedType ProductIntegerReservedType;

        private static readonly ProductDecimalReserved2Type ProductDecimalReserved2Type;

        private static readonly ProductDecimalReservedType ProductDecimalReservedType;

        private static readonly ProductIntegerReserved2Type ProductIntegerReserved2Type;

        private static readonly ProductTextReserved2Type ProductTextReserved2Type;

        private static readonly ProductTextReservedType ProductTextReservedType;

        private static readonly WholesalerListingRecommendedRetailPriceType WholesalerListingRecommendedRetailPriceType;

        private static readonly CustomerListingRecommendedRetailPriceType CustomerListingRecommendedRetailPriceType;

        private static readonly DirectWarehouseProductAvailabilityAdditionalInfoType DirectWarehouseProductAvailabilityAdditionalInfoType;

        private static readonly HistoricalOrderedQuantitiesAdditionalInfoType HistoricalOrderedQuantitiesAdditionalInfoType;

        internal static IEnumerable<OrderProductAdditionalInfoType> Instances
        {
            get
            {
                return PossibleInstances;
            }
        }

        /// <summary>
        /// Matching ignores case, so "historicalorderedquantities" resolves to the historical type;
        /// an unknown identifier returns null and changes no instance.
        /// </summary>
        internal static OrderProductAdditionalInfoType Parse(string identifier, OrderMode orderMode, ProductAdditionalInfoProperties additionalProperties)
        {
            var pfi = PossibleInstances.FirstOrDefault(x => x.Name.Equals(identifier, StringComparison.OrdinalIgnoreCase));
            if (pfi != null)
            {
                // Outside order-suggestion mode the direct-warehouse and historical kinds are
                // refused by returning null, and their stored properties are left unchanged.
                if (orderMode.Mode != OrderScreenMode.OrderSuggestion)
                {
                    if (pfi is DirectWarehouseProductAvailabilityAdditionalInfoType || pfi is HistoricalOrderedQuantitiesAdditionalInfoType)
                    {
                        return null;
                    }
                }
                // This writes to the shared instance, so parsing the same identifier again with
                // other properties replaces them for every user of that instance.
                pfi.AdditionalProperties = additionalProperties;
            }
            return pfi;
        }

        internal ProductAdditionalInfoProperties AdditionalProperties { get; set; }

        /// <summary>
        /// The customer listing, direct-warehouse and historical implementations return an empty
        /// list rather than null when nothing applies.
        /// </summary>
        internal abstract Task<IEnumerable<BuildInOrderProductAdditionalInfo>> GetProductAdditionalInfoAsync(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft,
            IAdditionalInfoFormater additionalInfoFormater);
    }
}
