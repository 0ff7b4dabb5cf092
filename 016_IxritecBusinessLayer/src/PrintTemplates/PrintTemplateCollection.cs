/*
 * Exposes the print templates stored in PrintTemplate joined with PrintTemplateVersion, limited to
 * the compatibilities and template types this code supports. The constructor gives the base
 * collection four things: the key column, the joined source, an extra filter, and the parameters
 * bound into that filter. It also sets the sort order. The base collection calls Load to build
 * each item through PrintTemplateFactory. Lookups by key or by index, and filtered loads, pass
 * straight through to base members.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.PrintTemplates
{
    public class PrintTemplateCollection : BusinessObjectCollection<int, PrintTemplate>
    {
        /// <summary>
        /// Upl templates are accepted only at this major version and a minor version up to the
        /// limit below: 5.6 or 5.0 pass, 5.7 or 6.0 do not.
        /// </summary>
        private const int SupportedUplMajorVersion = 5;
        private const int SupportedUplMinorVersion = 6;

        /// <summary>
        /// A template appears once for every version row it joins to.
        /// </summary>
        private const string DataSourceStatement = @"
         PrintTemplate
            join PrintTemplateVersion
              on PrintTemplate.PT_ID = PrintTemplateVersion.PT_ID";

        private const string OnlySupportedPrintTemplatesStatement = @"
          and ((PrintTemplate.PT_Compatibility = @uplCompatibility and PrintTemplateVersion.PTV_MajorVersion = @uplMajorVersion and PrintTemplateVersion.PTV_MinorVersion <= @uplMinorVersion) 
            or (PrintTemplate.PT_Compatibility = @hamCompatibility))         
              and (PrintTemplate.PT_Type = @orderType or PrintTemplate.PT_Type = @paymentType or PrintTemplate.PT_Type = @bookingSheetOfficialType or PrintTemplate.PT_Type = @bookingSheetSuggestedType or PrintTemplate.PT_Type = @compensationType or PrintTemplate.PT_Type = @monitoringType or PrintTemplate.PT_Type = @receivablePaymentType or PrintTemplate.PT_Type = @posMaterialMovementGive or PrintTemplate.PT_Type = @posMaterialMovementTake or PrintTemplate.PT_Type = @postAudit or PrintTemplate.PT_Type = @activitiesListType or PrintTemplate.PT_Type = @customerExtendedSummary or PrintTemplate.PT_Type = @recommendationType)";

        /// <summary>
        /// Creates fresh converters, which are used only while the parameters are being built.
        /// </summary>
        public PrintTemplateCollection() : this(new PrintTemplateCompatibilityToDbValueConverter(), new PrintTemplateTypeToDbValueConverter())
        {
        }

        /// <summary>
        /// The converters turn the compatibility and type enum values into the strings stored in
        /// PT_Compatibility and PT_Type.
        /// </summary>
        private PrintTemplateCollection(PrintTemplateCompatibilityToDbValueConverter printTemplateCompatibilityToDbValueConverter, PrintTemplateTypeToDbValueConverter printTemplateTypeToDbValueConverter) : base("PrintTemplate.PT_ID",
            DataSourceStatement,
            OnlySupportedPrintTemplatesStatement,
            new DbStringParameter("uplCompatibility", printTemplateCompatibilityToDbValueConverter.Convert(PrintTemplateCompatibility.Upl)),
            new DbStringParameter("hamCompatibility", printTemplateCompatibilityToDbValueConverter.Convert(PrintTemplateCompatibility.Ham)),
            new DbIntParameter("uplMajorVersion", SupportedUplMajorVersion),
            new DbIntParameter("uplMinorVersion", SupportedUplMinorVersion),

            new DbStringParameter("orderType", printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.Order)),
            new DbStringParameter("paymentType", printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.Payment)),
            new DbStringParameter("bookingSheetOfficialType", printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.BookingSheetOfficial)),
            new DbStringParameter("bookingSheetSuggestedType", printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.BookingSheetSuggested)),
            new DbStringParameter("compensationType", printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.Compensation)),
            new DbStringParameter("monitoringType", printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.Monitoring)),
            new DbStringParameter("receivablePaymentType", printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.ReceivablePayment)),
            new DbStringParameter("posMaterialMovementTake", printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.PosMaterialMovementTake)),
            new DbStringParameter("posMaterialMovementGive", printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.PosMaterialMovementGive)),
            new DbStringParameter("postAudit", printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.PosAudit)),
            new DbStringParameter("activitiesListType", printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.ActivitiesList)),
            new DbStringParameter("customerExtendedSummary", printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.CustomerExtendedSummary)),
            new DbStringParameter("recommendationType", printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.Recommendation)))
        {
            // Templates without a friendly name sort by PT_Name, because coalesce returns the
            // first non-null column.
            SetItemsOrder(new SortingDescription("coalesce(PrintTemplate.PT_FriendlyName, PrintTemplate.PT_Name)", SortingDirection.Ascending));
        }

        /// <summary>
        /// The key is a PT_ID value.
        /// </summary>
        public PrintTemplate GetCodelistItem(int codelistItemKey)
        {
            return GetObjectByInternalId(codelistItemKey);
        }

        public PrintTemplate GetCodelistItemAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Passes the typed filter builder to the base and returns the keys it loads.
        /// </summary>
        public IEnumerable<int> LoadItems(PrintTemplateCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Builds a new factory on each call and creates the template from its PT_ID.
        /// </summary>
        protected override PrintTemplate Load(int primaryKey)
        {
            var printTemplateFactory = new PrintTemplateFactory();
            return printTemplateFactory.CreatePrintTemplate(primaryKey);
        }
    }
}
