/*
 * String constants that name XML attributes, and the fixed values those attributes can take, for
 * order document configuration. Being const, each value is copied into the code that uses it at
 * compile time. The class itself carries no state.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
    /// <summary>
    /// With no access modifier the class is internal, so these constants are visible only inside
    /// their assembly.
    /// </summary>
    class XmlConfigurationAtributes
    {
        internal const string ValueString = "Value";
        internal const string TitleString = "Title";
        internal const string ParameterString = "Parameter";
        internal const string IdString = "Id";
        internal const string ColorString = "Color";
        internal const string TextString = "Text";
        internal const string TypeString = "Type";
        internal const string AllowFilteringOnlyInAllProducts = "AllowFilteringOnlyInAllProducts";
        /// <summary>
        /// Values for a default product selection setting; no constant in this class holds that
        /// setting's attribute name.
        /// </summary>
        internal const string DefaultProductSelectionManuallyValue = "Manually";
        internal const string DefaultProductSelectionAutomaticallyValue = "Automatically";
        internal const string LanguageCultureName = "LanguageCultureName";
        internal const string FontSize = "FontSize";
        /// <summary>
        /// The three values following FontSize; the FontStyle values below are arranged the same
        /// way.
        /// </summary>
        internal const string FontSizeLarge = "Large";
        internal const string FontSizeMedium = "Medium";
        internal const string FontSizeSmall = "Small";
        internal const string FontStyle = "FontStyle";
        internal const string FontStyleBold = "Bold";
        internal const string FontStyleItalic = "Italic";
        internal const string FontStyleCondensed = "Condensed";
        internal const string ShowLabel = "ShowLabel";
        internal const string Separator = "Separator";
        internal const string SeparatorSpace = "Space";
        internal const string SeparatorPipe = "Pipe";
        internal const string SeparatorComma = "Comma";
        internal const string SeparatorSlash = "Slash";
        internal const string SeparatorCircle = "Circle";
        /// <summary>
        /// Here the constant name and the string differ: HiddenIfEmpty holds "HideIfEmpty" and
        /// HiddenWhenInContext holds "HideInContext", and the string is the literal text.
        /// </summary>
        internal const string HiddenIfEmpty = "HideIfEmpty";
        internal const string HiddenWhenInContext = "HideInContext";
        internal const string HorizontalAlignment = "HorizontalAlignment";
        internal const string HorizontalAlignmentLeft = "Left";
        internal const string HorizontalAlignmentRight = "Right";
        internal const string HorizontalAlignmentAuto = "Auto";
        internal const string RowTypeHeader = "Header";
        /// <summary>
        /// RowTypeTitle holds "Title", the same string as TitleString, so a comparison against
        /// either gives the same result.
        /// </summary>
        internal const string RowTypeTitle = "Title";
        internal const string RowTypeStandard = "Standard";
        internal const string RowTypeEmpty = "Empty";
        /// <summary>
        /// Workflow and payment term values have no attribute-name constant here either.
        /// </summary>
        internal const string OrderTakingWorkflowOrderRowsFirstValue = "OrderRowsFirst";
        internal const string OrderTakingWorkflowOrderHeaderFirstValue = "OrderHeaderFirst";
        internal const string OrderTakingWorkflowCampaignsFirstValue = "CampaignsFirst";
        internal const string PaymentTermModificationAllowed = "Allowed";
        internal const string PaymentTermModificationNotAllowed = "NotAllowed";
        internal const string OrderFinalizationWorkflowOrderHeaderAndCheckout = "OrderHeaderAndCheckout";
        internal const string OrderFinalizationWorkflowCheckoutOnly = "CheckoutOnly";
        /// <summary>
        /// Both Yes/No pairs hold identical strings, so either pair compares equally.
        /// </summary>
        internal const string DisplayAppliedDiscountValueYes = "Yes";
        internal const string DisplayAppliedDiscountValueNo = "No";
        internal const string DisplayOrderTotalValueYes = "Yes";
        internal const string DisplayOrderTotalValueNo = "No";
        /// <summary>
        /// Width through Outlined are attribute names with no value constants defined alongside
        /// them.
        /// </summary>
        internal const string Width = "Width";
        internal const string MaxLines = "MaxLines";
        internal const string TextColor = "TextColor";
        internal const string ShowInList = "ShowInList";
        internal const string Outlined = "Outlined";
    }
}
