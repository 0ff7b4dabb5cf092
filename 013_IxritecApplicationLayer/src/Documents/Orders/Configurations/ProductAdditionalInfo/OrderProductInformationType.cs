/*
 * Registry of built-in product information kinds. The static constructor creates and registers one
 * shared instance of each kind, and Parse resolves a configured name to one of them. Each kind
 * synchronously builds BuildInOrderProductInformation entries from IProductInformationData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal abstract class OrderProductInformationType : NamedInstance<OrderProductInformationType>
    {
        /// <summary>
        /// Runs before the type is first used, so Instances yields the five kinds in this order:
        /// customer code, wholesaler code, real id, default-unit barcode, minimal-unit barcode.
        /// </summary>
        static OrderProductInformationType()
        {
            CustomerProductCodeType = new CustomerProductCodeType();
            WholesalerProductCodeType = new WholesalerProductCodeType();
            ProductRealIdType = new ProductRealIdType();
            DefaultUnitBarcodeType = new DefaultUnitBarcodeType();
            MinimalUnitBarcodeType = new MinimalUnitBarcodeType();

            PossibleInstances.Add(CustomerProductCodeType);
            PossibleInstances.Add(WholesalerProductCodeType);
            PossibleInstances.Add(ProductRealIdType);
            PossibleInstances.Add(DefaultUnitBarcodeType);
            PossibleInstances.Add(MinimalUnitBarcodeType);
        }

        protected OrderProductInformationType(string name) : base(name)
        {
            
        }

        private static readonly CustomerProductCodeType CustomerProductCodeType;

        private static readonly WholesalerProductCodeType WholesalerProductCodeType;

        private static readonly ProductRealIdType ProductRealIdType;

        private static readonly DefaultUnitBarcodeType DefaultUnitBarcodeType;

        private static readonly MinimalUnitBarcodeType MinimalUnitBarcodeType;

        internal static IEnumerable<OrderProductInformationType> Instances
        {
            get
            {
                return PossibleInstances;
            }
        }

        /// <summary>
        /// Names are matched ignoring case, so "defaultunitbarcode" finds the default-unit barcode
        /// type; an unknown name returns null. Unlike the additional info registry, there is no
        /// order-mode check and nothing is stored on the instance.
        /// </summary>
        internal static OrderProductInformationType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        internal abstract IEnumerable<BuildInOrderProductInformation> GetProductInformation(IProductInformationData productInformationData);
    }
}
