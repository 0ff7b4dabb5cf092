/*
 * Builds the extra SQL conditions that narrow a print template collection query, either to a
 * single template type or to a set of allowed formats. Each Filter method pairs a constant SQL
 * fragment with a string parameter and hands both to AddFilter from the
 * BusinessObjectCollectionFilterBuilder base class. Type values come from a
 * PrintTemplateTypeToDbValueConverter. That converter also maps stored type strings back to enum
 * values in PrintTemplateFactory, so a filter matches exactly the string a loaded template's type
 * was read from. Callers invoke the Filter methods they need before the base builder's filters are
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.PrintTemplates
{
   public class PrintTemplateCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      /// <summary>
      /// Every fragment starts with "and", so it only forms valid SQL after a condition that comes
      /// before it. Each type fragment uses its own parameter name, so several type filters can
      /// share one command without a name clash. If two different type filters end up in the same
      /// where clause, no row can satisfy both, because all the mapped type strings differ.
      /// </summary>
      private const string OnlyOrderPrintTemplatesStatement = @"
         and PrintTemplate.PT_Type = @onlyOrderPrintTemplates";

      private const string OnlyPaymentPrintTemplatesStatement = @"
         and PrintTemplate.PT_Type = @onlyPaymentPrintTemplates";

      private const string OnlyBookingSheetOfficialPrintTemplatesStatement = @"
         and PrintTemplate.PT_Type = @onlyBookingSheetOfficialPrintTemplates";

      private const string OnlyBookingSheetSuggestedPrintTemplatesStatement = @"
         and PrintTemplate.PT_Type = @onlyBookingSheetSuggestedPrintTemplates";
      
      private const string OnlyCompensationPrintTemplatesStatement = @"
         and PrintTemplate.PT_Type = @onlyCompensationPrintTemplates";

      private const string OnlyMonitoringPrintTemplatesStatement = @"
         and PrintTemplate.PT_Type = @onlyMonitoringPrintTemplates";

      private const string OnlyReceivablePaymentPrintTemplatesStatement = @"
         and PrintTemplate.PT_Type = @onlyReceivablePaymentPrintTemplates";

      private const string OnlyPosMaterialMovementGivePrintTemplatesStatement = @"
         and PrintTemplate.PT_Type = @onlyPosMaterialMovementGivePrintTemplates";

      private const string OnlyPosMaterialMovementTakePrintTemplatesStatement = @"
         and PrintTemplate.PT_Type = @onlyPosMaterialMovementTakePrintTemplates";

      private const string OnlyPosAuditPrintTemplatesStatement = @"
         and PrintTemplate.PT_Type = @onlyPosAuditPrintTemplates";

      private const string OnlyActivitiesListPrintTemplatesStatement = @"
         and PrintTemplate.PT_Type = @onlyActivitiesListPrintTemplates";
      
      private const string OnlyCustomerExtendedSummaryPrintTemplatesStatement = @"
         and PrintTemplate.PT_Type = @onlyCustomerExtendedSummaryPrintTemplates";

      private const string OnlyRecommendationPrintTemplatesStatement = @"
         and PrintTemplate.PT_Type = @onlyRecommendationPrintTemplates";

      private const string OnlySupportedPrintTemplateFormatsStatement = @"
          and PrintTemplate.PT_Format in (@formats)";

      /// <summary>
      /// One converter per builder instance, shared by all the type filter methods to turn enum
      /// values into the stored PT_Type strings.
      /// </summary>
      private readonly PrintTemplateTypeToDbValueConverter _printTemplateTypeToDbValueConverter;

      public PrintTemplateCollectionFilterBuilder()
      {
         _printTemplateTypeToDbValueConverter = new PrintTemplateTypeToDbValueConverter();
      }

      /// <summary>
      /// All the type filter methods follow this pattern: fragment, parameter name matching the
      /// fragment's placeholder, and the converted type string. Calling the same method twice adds
      /// a second parameter with the same name.
      /// </summary>
      public void FilterOrderPrintTemplates()
      {
         AddFilter(new Filter(OnlyOrderPrintTemplatesStatement,
                              new DbStringParameter("onlyOrderPrintTemplates",
                                                    _printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.Order),
                                                    true)));
      }

      public void FilterPaymentPrintTemplates()
      {
         AddFilter(new Filter(OnlyPaymentPrintTemplatesStatement,
                              new DbStringParameter("onlyPaymentPrintTemplates",
                                                    _printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.Payment),
                                                    true)));
      }

      public void FilterBookingSheetOfficialPrintTemplates()
      {
         AddFilter(new Filter(OnlyBookingSheetOfficialPrintTemplatesStatement,
                              new DbStringParameter("onlyBookingSheetOfficialPrintTemplates",
                                                    _printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.BookingSheetOfficial),
                                                    true)));
      }

      public void FilterBookingSheetSuggestedPrintTemplates()
      {
         AddFilter(new Filter(OnlyBookingSheetSuggestedPrintTemplatesStatement,
                              new DbStringParameter("onlyBookingSheetSuggestedPrintTemplates",
                                                    _printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.BookingSheetSuggested),
                                                    true)));
      }

      public void FilterCompensationPrintTemplates()
      {
         AddFilter(new Filter(OnlyCompensationPrintTemplatesStatement,
                              new DbStringParameter("onlyCompensationPrintTemplates",
                                                    _printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.Compensation),
                                                    true)));
      }

      public void FilterMonitoringPrintTemplates()
      {
         AddFilter(new Filter(OnlyMonitoringPrintTemplatesStatement,
                              new DbStringParameter("onlyMonitoringPrintTemplates",
                                                    _printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.Monitoring),
                                                    true)));
      }

      /// <summary>
      /// The enum value ReceivablePayment is converted to the stored string "ReceivablesPayment",
      /// so the parameter holds that spelling, not the enum name.
      /// </summary>
      public void FilterReceivablePaymentPrintTemplates()
      {
         AddFilter(new Filter(OnlyReceivablePaymentPrintTemplatesStatement,
                              new DbStringParameter("onlyReceivablePaymentPrintTemplates",
                                                    _printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.ReceivablePayment),
                                                    true)));
      }

      public void FilterPosMaterialMovementGivePrintTemplates()
      {
         AddFilter(new Filter(OnlyPosMaterialMovementGivePrintTemplatesStatement,
                              new DbStringParameter("onlyPosMaterialMovementGivePrintTemplates",
                                                    _printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.PosMaterialMovementGive),
                                                    true)));
      }

      public void FilterPosMaterialMovementTakePrintTemplates()
      {
         AddFilter(new Filter(OnlyPosMaterialMovementTakePrintTemplatesStatement,
                              new DbStringParameter("onlyPosMaterialMovementTakePrintTemplates",
                                                    _printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.PosMaterialMovementTake),
                                                    true)));
      }

      public void FilterPosAuditPrintTemplates()
      {
         AddFilter(new Filter(OnlyPosAuditPrintTemplatesStatement,
                              new DbStringParameter("onlyPosAuditPrintTemplates",
                                                    _printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.PosAudit),
                                                    true)));
      }

      public void FilterActivitiesListPrintTemplates()
      {
         AddFilter(new Filter(OnlyActivitiesListPrintTemplatesStatement,
                              new DbStringParameter("onlyActivitiesListPrintTemplates",
                                                    _printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.ActivitiesList),
                                                    true)));
      }
      
      public void FilterCustomerExtendedSummaryPrintTemplates()
      {
         AddFilter(new Filter(OnlyCustomerExtendedSummaryPrintTemplatesStatement,
                              new DbStringParameter("onlyCustomerExtendedSummaryPrintTemplates",
                                                    _printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.CustomerExtendedSummary),
                                                    true)));
      }

      public void FilterRecommendationPrintTemplates()
      {
         AddFilter(new Filter(OnlyRecommendationPrintTemplatesStatement,
                              new DbStringParameter("onlyRecommendationPrintTemplates",
                                                    _printTemplateTypeToDbValueConverter.Convert(PrintTemplateType.Recommendation),
                                                    true)));
      }

      public void FilterSupportedPrintTemplateFormats(IEnumerable<string> formats)
      {
         // The input is materialised once, so a lazy sequence is enumerated a single time and
         // indexes line up between names and values.
         var formatList     = formats.ToList();
         // Names depend only on position, so a duplicate format still gets its own parameter, for
         // example supportedFormat0 and supportedFormat1 both bound to the same value.
         var parameterNames = formatList.Select((format, index) => $"supportedFormat{index}").ToList();

         // The placeholder is swapped for the joined "@name" list. The cast makes ToArray produce
         // DbParameter[] rather than DbStringParameter[], and parameterNames[index] keeps each
         // value bound to the name placed in the SQL.
         AddFilter(new Filter(OnlySupportedPrintTemplateFormatsStatement.Replace("@formats", string.Join(", ", parameterNames.Select(name => $"@{name}").ToList())),
                              formatList.Select((format, index) => (DbParameter)new DbStringParameter(parameterNames[index], format, true)).ToArray()));
      }
   }
}
