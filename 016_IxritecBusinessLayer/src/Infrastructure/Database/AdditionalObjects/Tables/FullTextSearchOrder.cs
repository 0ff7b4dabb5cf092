/*
 * Targets the FullTextSearchOrder table and keeps one process-wide list of order search fields
 * that decides which indexed columns a search ignores. The list can be replaced wholesale through
 * the static setter and is read afresh on each call, so a change affects every filter built
 * afterwards by any instance. GetFinalOrderExcludedFields turns each missing field into a column
 * pair shaped for the base GetFilter overload that takes excluded fields.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal class FullTextSearchOrder : FullTextSearchTable
   {
      /// <summary>
      /// Static, so all instances share one list; it starts with four fields.
      /// </summary>
      private static IEnumerable<OrderSearchField> _finalOrdersSearchFields =
         new List<OrderSearchField>
         {
            OrderSearchField.Id,
            OrderSearchField.PONumber,
            OrderSearchField.WholesalerName,
            OrderSearchField.OrderedProductId
         };

      public FullTextSearchOrder() : base("FullTextSearchOrder")
      {
      }

      internal static void UpdateFinalOrdersSearchFields(IEnumerable<OrderSearchField> finalOrderSearchFields)
      {
         _finalOrdersSearchFields = finalOrderSearchFields;
      }

      internal static IEnumerable<OrderSearchField> GetFinalOrderSearchFields()
      {
         return _finalOrdersSearchFields;
      }

      internal FullTextSearchTableField[] GetFinalOrderExcludedFields()
      {
         var finalOrderSearchFields = GetFinalOrderSearchFields();
         var finalOrderExcludedFields = new List<FullTextSearchTableField>();

         // Example: with only Id and PONumber in the list, just the Wholesaler_name pair is
         // returned.
         if (!finalOrderSearchFields.Contains(OrderSearchField.Id))
         {
            finalOrderExcludedFields.Add(new FullTextSearchTableField("Order_ID", "ORD_OrderID"));
         }

         if (!finalOrderSearchFields.Contains(OrderSearchField.PONumber))
         {
            finalOrderExcludedFields.Add(new FullTextSearchTableField("Order_PONumber", "ORD_PONumber"));
         }

         if (!finalOrderSearchFields.Contains(OrderSearchField.WholesalerName))
         {
            finalOrderExcludedFields.Add(new FullTextSearchTableField("Wholesaler_name", "Wholesaler_name"));
         }

         return finalOrderExcludedFields.ToArray();
      }
   }
}
