/*
 * Defines the string names of the configuration elements for orders, grouped by region into
 * validations, general settings, initialization, product list, custom data sources, external
 * pricing, row types, returnables, header data, copy options and similar sections. Every member is
 * an internal const string, so each value is a compile-time literal copied into every use site in
 * the assembly. A changed value only takes effect once those callers are recompiled, and it is the
 * literal, not the constant's name, that has to match the configuration text.
 */
namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
	/// <summary>
	/// Holds no state or behaviour; it only supplies names, so callers reference these constants
	/// instead of repeating the literals.
	/// </summary>
	internal class OrderConfigurationElement
	{
		#region OrderValidations Element Names

		/// <summary>
		/// In most constants the value equals the constant's name, but several below differ, so
		/// check the literal before matching configuration text.
		/// </summary>
		internal const string OrderValidations = "OrderValidations";
		internal const string OrderItemValidations = "OrderItemValidations";
		internal const string BuiltInValidation = "BuiltInValidation";

		#endregion

		#region CustomOrderValidations Element Names

		internal const string CustomValidation = "CustomValidation";

		#endregion

		#region GeneralSettings Element Names

		internal const string GeneralSettings = "GeneralSettings";
		internal const string AvailableForPayment = "AvailableForPayment";

		#endregion

		#region ProductList Element Names

		internal const string ProductList = "ProductList";

		#endregion

		#region DocumentEntryValidations Element Names

		internal const string DocumentEntryValidations = "DocumentEntryValidations";

		#endregion

		#region OrderInitialization Element Names

		internal const string AvailableForEdit = "AvailableForEdit";
		internal const string OrderInitialization = "OrderInitialization";
		internal const string DefaultWholesaler = "DefaultWholesaler";
		internal const string BuiltInWholesaler = "BuiltInWholesaler";
		internal const string CustomWholesaler = "CustomWholesaler";
		internal const string DeliveryDate = "DeliveryDate";
		internal const string BuiltInDeliveryDate = "BuiltInDeliveryDate";
		internal const string CustomDeliveryDate = "CustomDeliveryDate";

		internal const string ShowApplicableRowManualDiscounts = "ShowApplicableRowManualDiscounts";

		#endregion

		#region ProductList Element Names

		/// <summary>
		/// This is the second region titled ProductList; the ProductList constant itself is
		/// declared in the earlier region of that title.
		/// </summary>
		internal const string ProductBasePrice = "ProductBasePrice";
		internal const string BuiltInProductBasePrice = "BuiltInProductBasePrice";
		internal const string CustomProductBasePrice = "CustomProductBasePrice";
		internal const string InitialSetOfProducts = "InitialSetOfProducts";
		internal const string BuiltInSetOfProducts = "BuiltInSetOfProducts";
		internal const string CustomSetOfProducts = "CustomSetOfProducts";
		internal const string CustomProductList = "CustomProductList";
		internal const string CustomInitialSetOfProducts = "CustomInitialSetOfProducts";

		#endregion

		#region All Custom Product Data Source Element Names

		internal const string CustomOrderStatistics = "CustomOrderStatistics";
		internal const string Statistic = "Statistic";
		/// <summary>
		/// The name has an Order prefix that the value lacks, so the text to match is
		/// "ProductSorting".
		/// </summary>
		internal const string OrderProductSorting = "ProductSorting";
		internal const string CustomProductSortingItems = "CustomProductSortingItems";
		internal const string CustomSorting = "CustomSorting";
		internal const string CustomProductAdditionalInfo = "CustomProductAdditionalInfo";
		/// <summary>
		/// The value is only the generic "Item"; its tie to CustomProductAdditionalInfo exists only
		/// in the constant's name and its region.
		/// </summary>
		internal const string CustomProductAdditionalInfoItem = "Item";
		internal const string CustomProductFlags = "CustomProductFlags";
		/// <summary>
		/// Holds the same literal as CfgCustomFlag in the External pricing region, so both
		/// constants match the same element name.
		/// </summary>
		internal const string CustomFlag = "CustomFlag";

		#endregion

		#region CustomOrderInitialization Element Names

		internal const string CustomOrderInitialization = "CustomOrderInitialization";
		internal const string CustomDefaultWholesaler = "CustomDefaultWholesaler";

		#endregion

		#region CustomDocumentValidations Element Names

		internal const string CustomOrderValidations = "CustomOrderValidations";
		internal const string CustomOrderItemValidations = "CustomOrderItemValidations";
		/// <summary>
		/// The value is the short "Validation", not "CustomValidationItem" as the name suggests.
		/// </summary>
		internal const string CustomValidationItem = "Validation";
		/// <summary>
		/// The name says Order, but the value says Document ("CustomDocumentEntryValidations"), in
		/// line with DocumentEntryValidations above.
		/// </summary>
		internal const string CustomOrderEntryValidations = "CustomDocumentEntryValidations";

		#endregion

		#region External pricing

		internal const string ProductAdditionalInfo = "ProductAdditionalInfo";
		internal const string ProductFlags = "ProductFlags";
		internal const string OrderStatistics = "OrderStatistics";
		internal const string CustomItem = "CustomItem";
		/// <summary>
		/// Shares the value "CustomFlag" with the CustomFlag constant. Changing one literal without
		/// the other would make two constants that now match the same text name different elements.
		/// </summary>
		internal const string CfgCustomFlag = "CustomFlag";
		internal const string CustomStatistic = "CustomStatistic";
		internal const string ExternalPricing = "ExternalPricing";
		internal const string ExternalPricingMode = "ExternalPricingMode";

		#endregion

		#region CustomOrderGeneralSettings Element Names
		internal const string CustomGeneralSettings = "CustomGeneralSettings";
		internal const string CustomCancellationAvailability = "CustomCancellationAvailability";
		internal const string BuiltInCancellationAvailability = "BuiltInCancellationAvailability";
		internal const string CustomSignatureRequirement = "CustomSignatureRequirement";
		internal const string BuiltInSignatureRequirement = "BuiltInSignatureRequirement";
		internal const string BuiltInEditAvailability = "BuiltInEditAvailability";
		internal const string CreateDocumentsForCustomersWithCreditBlock = "CreateDocumentsForCustomersWithCreditBlock";

		#endregion

		#region OrderRowTypes

		internal const string AllowedOrderRowTypes = "AllowedOrderRowTypes";
		internal const string BuiltInOrderRowTypes = "BuiltInOrderRowTypes";
		internal const string CustomOrderRowTypes = "CustomOrderRowTypes";
		internal const string CustomAllowedOrderRowTypes = "CustomAllowedOrderRowTypes";

		#endregion

		#region SpecialPriceLabels

		/// <summary>
		/// These generic short names ("Value", "Label") carry no base-price prefix, so only the
		/// constant's name and region relate them to base prices.
		/// </summary>
		internal const string BasePriceValue = "Value";
		internal const string BasePriceLabel = "Label";

		#endregion

		#region AutomaticallyAddReturnables

		internal const string AutomaticallyAddReturnables = "AutomaticallyAddReturnables";
		/// <summary>
		/// The value is the plain "RowType"; the AutomaticallyAddReturnables part appears only in
		/// the constant's name.
		/// </summary>
		internal const string AutomaticallyAddReturnablesRowType = "RowType";

		#endregion

		#region DeliverySchedule

		internal const string DeliverySchedule = "DeliverySchedule";

		#endregion

		#region CustomOrderHeaderDataSource

		internal const string Campaigns = "Campaigns";
		internal const string AvailableCampaignTypes = "AvailableCampaignTypes";
		internal const string OtherHeaderFields = "OtherHeaderFields";
		internal const string CustomOtherHeaderFields = "CustomOtherHeaderFields";
		/// <summary>
		/// The value "Field" is a single generic word, placed in this region beside
		/// OtherHeaderFields and CustomOtherHeaderFields.
		/// </summary>
		internal const string Field = "Field";

		#endregion

		#region Custom Copy Options

		internal const string CustomCopyOptions = "CustomCopyOptions";
		internal const string CopyOption = "CopyOption";
		internal const string CopyOptions = "CopyOptions";
		internal const string CustomCopyOption = "CustomCopyOption";

		#endregion

		/// <summary>
		/// Declared outside every region, after all the grouped names.
		/// </summary>
		internal const string NextPackagingNotification = "NextPackagingNotification";
	}
}
