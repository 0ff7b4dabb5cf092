/*
 * Keeps a registry of four singleton information types, filled by the static constructor. Parse
 * finds a type by its registered name, ignoring case, and each subclass builds entries for a
 * product, customer and sales team. BookingSheetConfiguration uses Parse to turn raw configuration
 * values into entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.BookingSheets.Configurations.ProductAdditionalInfo
{
    internal abstract class BookingSheetProductInformationType : NamedInstance<BookingSheetProductInformationType>
    {
        private static readonly CustomerProductCodeType CustomerProductCodeType = new CustomerProductCodeType();
        private static readonly ProductRealIdType ProductRealIdType = new ProductRealIdType();
        private static readonly DefaultUnitBarcodeType DefaultUnitBarcodeType = new DefaultUnitBarcodeType();
        private static readonly MinimalUnitBarcodeType MinimalUnitBarcodeType = new MinimalUnitBarcodeType();

        /// <summary>
        /// The order of registration sets the order of Instances and decides which type Parse
        /// returns first when names match.
        /// </summary>
        static BookingSheetProductInformationType()
        {
            PossibleInstances.Add(CustomerProductCodeType);
            PossibleInstances.Add(ProductRealIdType);
            PossibleInstances.Add(DefaultUnitBarcodeType);
            PossibleInstances.Add(MinimalUnitBarcodeType);
        }

        protected BookingSheetProductInformationType(string name) : base(name)
        {
        }

        internal static IEnumerable<BookingSheetProductInformationType> Instances => PossibleInstances;

        /// <summary>
        /// Example: "defaultunitbarcode" matches the DefaultUnitBarcodeType instance, whose name is
        /// "DefaultUnitBarcode". An unregistered or null name matches nothing, so the method
        /// returns null.
        /// </summary>
        internal static BookingSheetProductInformationType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        internal abstract IEnumerable<BuildInBookingSheetProductInformation> GetProductInformation(Product product, Customer customer, SalesTeam salesTeam);
    }
}
