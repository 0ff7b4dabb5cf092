/*
 * Holds the element, attribute and value names that BookingSheetConfigurationRepository matches
 * when it reads the BookingSheet configuration and customization XML documents.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order.Repository
{
    internal class BookingSheetConfigurationConst
    {
        internal const string ConfigNameBookingSheet = "BookingSheet";
        internal const string Configuration = "Configuration";
        internal const string Customization = "Customization";
        internal const string ProductList = "ProductList";

        internal const string DefaultBasePrice = "DefaultBasePrice";
        /// <summary>
        /// Unlike the other names, this one is an attribute, read from the DefaultBasePrice element
        /// that is the parent of the chosen base price element.
        /// </summary>
        internal const string DefaultBasePriceDisplayInUnitAtr = "DisplayInUnit";
        internal const string BuiltInBasePrice = "BuiltInBasePrice";
        internal const string CustomBasePrice = "CustomBasePrice";
        internal const string AtomicUnit = "AtomicUnit";
        internal const string MinimumUnit = "MinimumUnit";
        internal const string DefaultUnit = "DefaultUnit";
        internal const string CustomProductList = "CustomProductList";
        internal const string CustomDefaultBasePrice = "CustomDefaultBasePrice";

        internal const string BookingSheetOrderItemValidations = "BookingSheetOrderItemValidations";
        internal const string BuiltInValidation = "BuiltInValidation";
        /// <summary>
        /// Compared against the Value attribute of a BuiltInValidation element; it is the only
        /// validation value the repository recognizes.
        /// </summary>
        internal const string ConfirmedQuantityIsDifferentThanSuggestedQuantity =
            "ConfirmedQuantityIsDifferentThanSuggestedQuantity";
    }
}
