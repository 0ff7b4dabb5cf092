/*
 * Reads and caches the history of integer answers per product. GetValue asks the storage proxy for
 * the last stored answers tied to RelatedQuestion and IntParam, pairs each timestamp with the
 * parsed value and stores the list under the product id. Later calls for the same product return
 * that same list without asking the proxy again.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
  public class IntegerHistoricalAnswerMonitoringQuestion : HistoricalAnswerMonitoringQuestion
  {
    #region Fields
    private readonly Dictionary<int, List<Tuple<DateTime, int?>>> _values;
    #endregion

    internal IntegerHistoricalAnswerMonitoringQuestion(int monitoringId, int monitoringRowId)
      : base(monitoringId, monitoringRowId, "integer")
    {
      _values = new Dictionary<int, List<Tuple<DateTime, int?>>>();
    }
    #region Properties
    public override MonitoringQuestionDataType DataType { get { return MonitoringQuestionDataType.Integer; } }
    #endregion

    internal List<Tuple<DateTime, int?>> GetValue(BusinessLayer.Products.Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
    {
      if (!_values.ContainsKey(product.ProductInternalId))
      {
        var values = new List<Tuple<DateTime, int?>>();

        var storedValues =
          historicalMonitoringAnswerStorageProxy.GetLastDbAnswers(product.ProductInternalId, RelatedQuestion, IntParam);

        foreach (var storedValue in storedValues)
        {
          var dateTimeValues = storedValue.Item1;
          var dbValue = storedValue.Item2;
          // Blank or whitespace text becomes null, and any other text goes through int.Parse,
          // which throws on non-numeric text. Example: "12" gives 12 and " " gives null.
          var storedValue1 = string.IsNullOrWhiteSpace(dbValue) ? (int?)null : int.Parse(dbValue);
          var tuple = new Tuple<DateTime, int?>(dateTimeValues, storedValue1);
          values.Add(tuple);
        }
        _values.Add(product.ProductInternalId, values);
      }
      return _values[product.ProductInternalId];
    }
  }
}
