/*
 * Reads and caches the history of logical answers per product, much as the integer variant does,
 * but passes "text" to the base constructor. GetValue turns each stored string into a nullable
 * bool with its timestamp and keeps the list under the product id, so repeated calls for a product
 * reuse it.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
  public class LogicalHistoricalAnswerMonitoringQuestion : HistoricalAnswerMonitoringQuestion
  {
    #region Fields
    private readonly Dictionary<int, List<Tuple<DateTime, bool?>>> _values;
    #endregion

    internal LogicalHistoricalAnswerMonitoringQuestion(int monitoringId, int monitoringRowId, bool positiveValue)
      : base(monitoringId, monitoringRowId, "text")
    {
      _values = new Dictionary<int, List<Tuple<DateTime, bool?>>>();
      // GetValue never reads PositiveValue and decides true only from the stored text.
      PositiveValue = positiveValue;
    }
    #region Properties
    public override MonitoringQuestionDataType DataType { get { return MonitoringQuestionDataType.Logical; } }
    #endregion

    internal List<Tuple<DateTime, bool?>> GetValue(BusinessLayer.Products.Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
    {
      if (!_values.ContainsKey(product.ProductInternalId))
      {
        var values = new List<Tuple<DateTime, bool?>>();

        var storedValues =
          historicalMonitoringAnswerStorageProxy.GetLastDbAnswers(product.ProductInternalId, RelatedQuestion, IntParam);

        foreach (var storedValue in storedValues)
        {
          var dateTimeValues = storedValue.Item1;
          var dbValue = storedValue.Item2;
          // Only the exact text "1" gives true, any other non-blank text gives false, and blank
          // text gives null. Example: "0" and "true" both give false.
          var storedValue1 = string.IsNullOrWhiteSpace(dbValue) ? (bool?)null : dbValue.Equals("1");
          var tuple = new Tuple<DateTime, bool?>(dateTimeValues, storedValue1);
          values.Add(tuple);
        }
        _values.Add(product.ProductInternalId, values);
      }
      return _values[product.ProductInternalId];
    }
  }
}
