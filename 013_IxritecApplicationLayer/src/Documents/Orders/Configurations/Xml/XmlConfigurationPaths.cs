/*
 * Holds the XML location strings used to read the order configuration. Values beginning with "/"
 * are absolute paths from a root Configuration element. Bare names such as "BuiltInFlag" have no
 * leading slash, so they only select anything relative to a node picked by one of the absolute
 * section paths. All are compile-time constants, and some bare names share the same text.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
    class XmlConfigurationPaths
    {
        #region Value paths

        #region GeneralSettings

        /// <summary>
        /// Path to the default packaging unit setting under the ProductList section.
        /// </summary>
        internal const string ProductDefaultPackagingUnit = "/Configuration/ProductList/DefaultPackagingUnit";

        #endregion
        #endregion

        #region Combined paths

        #region ProductFlags

        /// <summary>
        /// Section path for product flags; the two bare names after it are the entry names that
        /// tell built-in flags from custom flags.
        /// </summary>
        internal const string ProductFlagsPath = "/Configuration/ProductFlags";

        internal const string BuiltInFlag = "BuiltInFlag";

        internal const string CustomFlag = "CustomFlag";

        #endregion

        #region PreviousOrderedProduct

        internal const string PreviousOrderedQuantities = "/Configuration/ProductList/PreviousOrderedQuantities";

        #endregion

        #region ProductFilter BuiltInFilter

        /// <summary>
        /// Unlike ProductFiltersPath further down, this already points at the BuiltInFilter entries
        /// inside the ProductFilters section.
        /// </summary>
        internal const string BuilInFilter = "/Configuration/ProductFilters/BuiltInFilter";

        #endregion

        #region OrderStatistics

        /// <summary>
        /// Section path for statistics, with BuiltInStatistic and CustomStatistic as its two entry
        /// names.
        /// </summary>
        internal const string OrderStatistics = "/Configuration/OrderStatistics";
	   internal const string BuiltInStatistic = "BuiltInStatistic";
	   internal const string CustomStatistic = "CustomStatistic";

        #endregion

        #region ProductAdditionalInfo

        internal const string ProductAdditionalInfoPath = "/Configuration/ProductAdditionalInfo";

        /// <summary>
        /// Same text as BuildInProductInformationPath, but the two constants are separate, so
        /// changing one leaves the other as it was.
        /// </summary>
        internal const string CustomProductAdditionalInfoPath = "CustomItem";

        internal const string BuildInProductAdditionalInfoPath = "BuiltInItem";

        #endregion

        #region ProductInformation
        internal const string ProductInformation = "/Configuration/ProductList/ProductInformation";

        internal const string BuildInProductInformationPath = "BuiltInItem";

        #endregion

        #region ProductFilters

        internal const string ProductFiltersPath = "/Configuration/ProductFilters";

        #endregion

        #region DefaultProductSelection

        internal const string DefaultProductSelectionPath = "/Configuration/GeneralSettings/DefaultProductSelection";

        #endregion

        #region ProductSorting

        /// <summary>
        /// Section path for sorting, with BuiltInSorting and CustomSorting as its entry names.
        /// </summary>
        internal const string ProductSortingPath = "/Configuration/ProductSorting";

        internal const string BuiltInSorting = "BuiltInSorting";

        internal const string CustomSorting = "CustomSorting";

        #endregion

        #region OrderFields

        internal const string OrderFieldsPath = "/Configuration/OrderFields";

        /// <summary>
        /// Repeats the OrderFieldsPath text plus "/Section" as a literal, so renaming the section
        /// means editing both constants.
        /// </summary>
        internal const string OrderFieldsGroupFieldsPath = "/Configuration/OrderFields/Section";

        #endregion

        #region OrderItemFields

        internal const string OrderItemFieldsPath = "/Configuration/OrderItemFields";

        /// <summary>
        /// Built the same way from OrderItemFieldsPath, so the two must be changed together.
        /// </summary>
        internal const string OrderItemFieldsGroupFieldsPath = "/Configuration/OrderItemFields/Section";

        #endregion

        #region Languages

        /// <summary>
        /// Bare names for localization entries; Field has the same text as TileRowFieldPath.
        /// </summary>
        internal const string Localization = "Localization";

        internal const string Field = "Field";

        #endregion

        #region OrderListFields

        internal const string TileListFieldsPath = "/Configuration/OrderListFields";

        /// <summary>
        /// A literal extension of TileListFieldsPath by "/Row", which has to be kept in step with
        /// it.
        /// </summary>
        internal const string TileRowPath = "/Configuration/OrderListFields/Row";
        #region Rows

        internal const string TileRowSettingsPath = "RowSettings";

        internal const string TileRowSettingPath = "RowSetting";

        internal const string TileRowFieldsPath = "Fields";

        internal const string TileRowFieldPath = "Field";

        #endregion

        #region Columns

        internal const string TileFieldSettingsPath = "FieldSettings";

        internal const string TileFieldSettingPath = "FieldSetting";

        #endregion

        #endregion

	   #region OrderTakingWorkflow

        /// <summary>
        /// Absolute paths under GeneralSettings for the workflow and display switches.
        /// </summary>
        internal const string OrderTakingWorkflowPath = "/Configuration/GeneralSettings/OrderTakingWorkflow";

        internal const string OrderFinalizationWorkflowPath = "/Configuration/GeneralSettings/OrderFinalizationWorkflow";

        internal const string PaymentTermModification = "/Configuration/GeneralSettings/PaymentTermModification";

        internal const string DisplayAppliedDiscountValuePath = "/Configuration/GeneralSettings/DisplayAppliedDiscountValue";

        internal const string DisplayOrderTotalValuePath = "/Configuration/GeneralSettings/DisplayOrderTotalValue";

        #endregion

        #region  OrderItemQuickEntryFields

        internal const string OrderItemQuickEntryFieldsPath = "/Configuration/OrderItemQuickEntryFields";

        #endregion

        #region ProductListItem

        /// <summary>
        /// Section path for a product list item; the bare names after it name its parts, from Image
        /// to ProductAdditionalInfo.
        /// </summary>
        internal const string ProductListItemPath = "/Configuration/ProductList/ProductListItem";

        internal const string Image = "Image";

        internal const string Title = "Title";

        internal const string Subtitle = "SubTitle";

        internal const string ProductBasePrice = "ProductBasePrice";

        internal const string AdditionalInformation = "AdditionalInformation";

        internal const string PrimaryInformation = "PrimaryInformation";

        internal const string SecondaryInformation = "SecondaryInformation";

        internal const string ProductFlags = "ProductFlags";

        internal const string ProductAdditionalInfo = "ProductAdditionalInfo";

        #endregion

        #endregion
    }
}
