/*
 * Internal contract for static columns that yield a product's value together with a color, as a
 * two-string tuple, given a historical answer storage proxy.
 */
using Ixritec.BusinessLayer.Products;
using System;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal interface IStaticColumnWithColor
    {
        Tuple<String, String> GetValueWithColor(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy);
    }
}
