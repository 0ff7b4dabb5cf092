/*
 * Translates PrintTemplateType values to the strings stored in PrintTemplate.PT_Type and back. The
 * collection filter builder writes these strings into type conditions, and PrintTemplateFactory
 * reads them back to choose which template subclass to create. Because both directions use one
 * table, a string changed here alters both what filters match and how existing rows decode.
 * Several stored strings differ from the enum names, for example PosMaterialMovementGive is stored
 * as "POSMoveGive" and ReceivablePayment as "ReceivablesPayment".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.PrintTemplates
{
   internal class PrintTemplateTypeToDbValueConverter
   {
      private const string Order = "Order";
      private const string Payment = "Payment";
      private const string BookingSheetOfficial = "BookingSheetOfficial";
      private const string BookingSheetSuggested = "BookingSheetSuggested";
      private const string Compensation = "Compensation";
      private const string Monitoring = "Monitoring";
      private const string ReceivablesPayment = "ReceivablesPayment";
      private const string PosMaterialMovementGive = "POSMoveGive";
      private const string PosMaterialMovementTake = "POSMoveTake";
      private const string PosAudit = "POSAudit";
      private const string ActivitiesList = "ActivitiesList";
      private const string CustomerExtendedSummary = "CustomerExtendedSummary";
      private const string Recommendation = "Recommendation";

      /// <summary>
      /// Every stored string is distinct, which keeps the reverse lookup unambiguous. A new type
      /// needs an entry here and a matching case in PrintTemplateFactory.
      /// </summary>
      private static readonly Dictionary<PrintTemplateType, string> Items = new Dictionary<PrintTemplateType, string>
                                                                                    {
                                                                                       {PrintTemplateType.Order, Order},
                                                                                       {PrintTemplateType.Payment, Payment},
                                                                                       {PrintTemplateType.BookingSheetOfficial, BookingSheetOfficial},
                                                                                       {PrintTemplateType.BookingSheetSuggested, BookingSheetSuggested},
                                                                                       {PrintTemplateType.Compensation, Compensation},
                                                                                       {PrintTemplateType.Monitoring, Monitoring},
                                                                                       {PrintTemplateType.ReceivablePayment, ReceivablesPayment},
                                                                                       {PrintTemplateType.PosMaterialMovementGive, PosMaterialMovementGive},
                                                                                       {PrintTemplateType.PosMaterialMovementTake, PosMaterialMovementTake},
                                                                                       {PrintTemplateType.PosAudit, PosAudit},
                                                                                       {PrintTemplateType.ActivitiesList, ActivitiesList},
                                                                                       {PrintTemplateType.CustomerExtendedSummary, CustomerExtendedSummary},
                                                                                       {PrintTemplateType.Recommendation, Recommendation}
         };

      /// <summary>
      /// Indexer lookup: an unmapped enum value throws KeyNotFoundException.
      /// </summary>
      internal string Convert(PrintTemplateType type)
      {
         return Items[type];
      }

      /// <summary>
      /// Linear scan with ordinal, case-insensitive comparison, so "posmovegive" returns
      /// PosMaterialMovementGive. A null or unknown string makes First throw
      /// InvalidOperationException.
      /// </summary>
      internal PrintTemplateType Convert(string type)
      {
         return Items.First(x => string.Compare(type, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
      }
   }
}
