/*
 * Loads one print template by primary key and returns it as the concrete subclass matching its
 * stored type. A single query joins PrintTemplate with PrintTemplateVersion and reads one row.
 * Stored type and compatibility strings are then decoded through the two DbValue converters, the
 * same mappings the collection filter builder uses for writing conditions. The decoded type
 * selects which subclass constructor receives the shared fields. Every subclass gets the same six
 * values: id, name, friendly name, compatibility, a "major.minor" version string and the raw
 * template bytes. Decoding and construction happen inside the using block, so the row is disposed
 * whether the method returns or throws.
 */
using System.IO;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.PrintTemplates
{
   internal class PrintTemplateFactory
   {
      /// <summary>
      /// Friendly name falls back to PT_Name through coalesce when PT_FriendlyName is null. The
      /// inner join means a template without any PrintTemplateVersion row yields no row at all.
      /// Column aliases here are the names read back from the row below, so renaming one requires
      /// changing both places.
      /// </summary>
      private const string SelectStatement = @"
         select PrintTemplate.PT_ID as PrintTemplateInternalId,
                PrintTemplate.PT_Name as PrintTemplateName,       
                PrintTemplate.PT_Compatibility as PrintTemplateCompatibility,        
                PrintTemplate.PT_Type as PrintTemplateType,         
                coalesce(PrintTemplate.PT_FriendlyName, PrintTemplate.PT_Name) as PrintTemplateFriendlyName,
                PrintTemplateVersion.PTV_MajorVersion as PrintTemplateMajorVersion,        
                PrintTemplateVersion.PTV_MinorVersion as PrintTemplateMinorVersion,
                PrintTemplateVersion.PTV_Data as PrintTemplateData
         from PrintTemplate
         join PrintTemplateVersion
            on PrintTemplate.PT_ID = PrintTemplateVersion.PT_ID 
         where PrintTemplate.PT_ID = @printTemplateId";

      /// <summary>
      /// Returns null when the query yields no row and throws RecordNotFoundException when a row
      /// arrives without an id. Unknown type or compatibility strings throw from the converters
      /// before any object is built.
      /// </summary>
      internal PrintTemplate CreatePrintTemplate(int primaryKey)
      {
         PrintTemplate printTemplate = null;

         // The row is read inside a using block, so it is disposed on every exit path, including
         // the throws below.
         using (DbDataReaderRow printTemplateDataRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectStatement,
                                                                                                            true,
                                                                                                            new DbIntParameter("printTemplateId",
                                                                                                                               primaryKey)))
         {
            // No row means no matching template. printTemplate stays null and that null is
            // returned to the caller instead of an exception.
            if(printTemplateDataRow != null)
            {
               var printTemplateInternalId = printTemplateDataRow.GetIntValue("PrintTemplateInternalId");

               // A row whose id column reads as null is treated as not found. The other branch
               // throws rather than returning null.
               if(printTemplateInternalId != null)
               {
                  var printTemplateTypeConverter = new PrintTemplateTypeToDbValueConverter();
                  // Decoded first. If the stored text matches no mapped type, First throws
                  // InvalidOperationException, and the remaining columns are never read.
                  var printTemplateType          = printTemplateTypeConverter.Convert(printTemplateDataRow.GetStringValue("PrintTemplateType", true));

                  var printTemplateName = printTemplateDataRow.GetStringValue("PrintTemplateName", true);

                  var printTemplateCompatibilityConverter = new PrintTemplateCompatibilityToDbValueConverter();
                  // The stored value is matched case-insensitively against the compatibility
                  // strings. Unmatched text throws in the same way as the type conversion.
                  PrintTemplateCompatibility printTemplateCompatibility =
                     printTemplateCompatibilityConverter.Convert(printTemplateDataRow.GetStringValue("PrintTemplateCompatibility", true));

                  // Already defaulted to PT_Name by the query's coalesce, so it is only empty here
                  // if both columns are.
                  var printTemplateFriendlyName = printTemplateDataRow.GetStringValue("PrintTemplateFriendlyName", true);

                  // Each null version part becomes 0 through GetValueOrDefault. For example, major
                  // 2 with minor 5 gives "2.5", and major 3 with a null minor gives "3.0".
                  var printTemplateVersion = $"{printTemplateDataRow.GetIntValue("PrintTemplateMajorVersion").GetValueOrDefault()}.{printTemplateDataRow.GetIntValue("PrintTemplateMinorVersion").GetValueOrDefault()}";

                  // The template content comes from the joined version row's PTV_Data, not from
                  // the PrintTemplate table.
                  var printTemplateData = printTemplateDataRow.GetBlobValue("PrintTemplateData", true);

                  // Each case passes the same six values to a different subclass, and the subclass
                  // alone fixes the Type property. There is one case for each of the 13 types
                  // PrintTemplateTypeToDbValueConverter maps.
                  switch (printTemplateType)
                  {
                     case PrintTemplateType.Order:
                        {
                           printTemplate = new OrderPrintTemplate(printTemplateInternalId.Value,
                                                                  printTemplateName,
                                                                  printTemplateFriendlyName,
                                                                  printTemplateCompatibility,
                                                                  printTemplateVersion,
                                                                  printTemplateData);
                           break;
                        }

                     case PrintTemplateType.Payment:
                        {
                           printTemplate = new PaymentPrintTemplate(printTemplateInternalId.Value,
                                                                    printTemplateName,
                                                                    printTemplateFriendlyName,
                                                                    printTemplateCompatibility,
                                                                    printTemplateVersion,
                                                                    printTemplateData);
                           break;
                        }

                     case PrintTemplateType.BookingSheetOfficial:
                        {
                           printTemplate = new BookingSheetOfficialPrintTemplate(printTemplateInternalId.Value,
                                                                                 printTemplateName,
                                                                                 printTemplateFriendlyName,
                                                                                 printTemplateCompatibility,
                                                                                 printTemplateVersion,
                                                                                 printTemplateData);
                           break;
                        }

                     case PrintTemplateType.BookingSheetSuggested:
                        {
                           printTemplate = new BookingSheetSuggestedPrintTemplate(printTemplateInternalId.Value,
                                                                                  printTemplateName,
                                                                                  printTemplateFriendlyName,
                                                                                  printTemplateCompatibility,
                                                                                  printTemplateVersion,
                                                                                  printTemplateData);
                           break;
                        }

                     case PrintTemplateType.Compensation:
                        {
                           printTemplate = new CompensationPrintTemplate(printTemplateInternalId.Value,
                                                                         printTemplateName,
                                                                         printTemplateFriendlyName,
                                                                         printTemplateCompatibility,
                                                                         printTemplateVersion,
                                                                         printTemplateData);
                           break;
                        }

                     case PrintTemplateType.Monitoring:
                        {
                           printTemplate = new MonitoringPrintTemplate(printTemplateInternalId.Value,
                                                                       printTemplateName,
                                                                       printTemplateFriendlyName,
                                                                       printTemplateCompatibility,
                                                                       printTemplateVersion,
                                                                       printTemplateData);
                           break;
                        }

                     case PrintTemplateType.ReceivablePayment:
                        {
                           printTemplate = new ReceivablePaymentPrintTemplate(printTemplateInternalId.Value,
                                                                              printTemplateName,
                                                                              printTemplateFriendlyName,
                                                                              printTemplateCompatibility,
                                                                              printTemplateVersion,
                                                                              printTemplateData);
                           break;
                        }

                     case PrintTemplateType.PosMaterialMovementGive:
                        {
                           printTemplate = new PosMaterialMovementGivePrintTemplate(printTemplateInternalId.Value,
                                                                                    printTemplateName,
                                                                                    printTemplateFriendlyName,
                                                                                    printTemplateCompatibility,
                                                                                    printTemplateVersion,
                                                                                    printTemplateData);
                           break;
                        }

                     case PrintTemplateType.PosMaterialMovementTake:
                        {
                           printTemplate = new PosMaterialMovementTakePrintTemplate(printTemplateInternalId.Value,
                                                                                    printTemplateName,
                                                                                    printTemplateFriendlyName,
                                                                                    printTemplateCompatibility,
                                                                                    printTemplateVersion,
                                                                                    printTemplateData);
                           break;
                        }

                     case PrintTemplateType.PosAudit:
                        {
                           printTemplate = new PosAuditPrintTemplate(printTemplateInternalId.Value,
                                                                     printTemplateName,
                                                                     printTemplateFriendlyName,
                                                                     printTemplateCompatibility,
                                                           printTemplateVersion,
                                                                     printTemplateData);
                           break;
                        }
                     case PrintTemplateType.ActivitiesList:
                        {
                           printTemplate = new ActivitiesListPrintTemplate(printTemplateInternalId.Value,
                                                                           printTemplateName,
                                                                           printTemplateFriendlyName,
                                                                           printTemplateCompatibility,
                                                                           printTemplateVersion,
                                                                           printTemplateData);
                           break;
                        }

                     case PrintTemplateType.CustomerExtendedSummary:
                        {
                           printTemplate = new CustomerExtendedSummaryPrintTemplate(printTemplateInternalId.Value,
                                                                                    printTemplateName,
                                                                                    printTemplateFriendlyName,
                                                                                    printTemplateCompatibility,
                                                                                    printTemplateVersion,
                                                                                    printTemplateData);
                           break;
                        }

                     case PrintTemplateType.Recommendation:
                        {
                           printTemplate = new RecommendationPrintTemplate(printTemplateInternalId.Value,
                                                                           printTemplateName,
                                                                           printTemplateFriendlyName,
                                                                           printTemplateCompatibility,
                                                                           printTemplateVersion,
                                                                           printTemplateData);
                           break;
                        }

                     // Only reached for an enum value without a case. A type added to the
                     // converter but not here would end at this throw, carrying the type name as
                     // message.
                     default:
                        throw new InvalidDataException(printTemplateType.ToString());
                  }
               }
               else
               {
                  // Reached when a row exists but its id column is null.
                  throw new RecordNotFoundException();
               }
            }
         }

         // Null only when the query returned no row, because every other path either assigns a
         // template or throws.
         return printTemplate;
      }

   }
}
