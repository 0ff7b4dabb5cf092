/*
 * Supplies the facings question's historical answers for a product as a list of date and value
 * pairs. The answers for a product are loaded through the storage proxy on the first request for
 * it, and later requests are served from a per-instance cache keyed by product internal id.
 * Answers are read as integers, which matches the "integer" SQL type passed to the base class.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
   /// <summary>
   /// Represents the monitoring question with answer is the facings
   /// </summary>
   public class FacingsHistoricalAnswerMonitoringQuestion : HistoricalAnswerMonitoringQuestion
   {
      /// <summary>
      /// Filled only by GetValue and never refreshed, so answers stored after the first load of a
      /// product are not seen by this instance.
      /// </summary>
      private readonly Dictionary<int, List<Tuple<DateTime, int?>>> _values;

      internal FacingsHistoricalAnswerMonitoringQuestion(int monitoringId, int monitoringRowId)
         : base(monitoringId, monitoringRowId, IntegerLastAnswerSqlType)
      {
         _values = new Dictionary<int, List<Tuple<DateTime, int?>>>();
      }

      /// <summary>
      /// Type of the data of the question (in this case the value is MonitoringQuestionDataType.Facings)
      /// </summary>
      public override MonitoringQuestionDataType DataType => MonitoringQuestionDataType.Facings;

      internal List<Tuple<DateTime, int?>> GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         if (_values.ContainsKey(product.ProductInternalId) == false)
         {
            var values = new List<Tuple<DateTime, int?>>();
            foreach (var historicalAnswers in historicalMonitoringAnswerStorageProxy.GetLastDbAnswers(product.ProductInternalId, RelatedQuestion, IntParam))
            {
               var date = historicalAnswers.Item1;
               // Blank text becomes null, and any other text goes through int.Parse, so "4" gives
               // 4 while non-numeric text throws.
               var value = string.IsNullOrWhiteSpace(historicalAnswers.Item2) == false ? (int?)int.Parse(historicalAnswers.Item2) : null;
               var tuple = new Tuple<DateTime, int?>(date, value);
               values.Add(tuple);
            }
            _values.Add(product.ProductInternalId, values);
         }

         return _values[product.ProductInternalId];
      }
   }
}
