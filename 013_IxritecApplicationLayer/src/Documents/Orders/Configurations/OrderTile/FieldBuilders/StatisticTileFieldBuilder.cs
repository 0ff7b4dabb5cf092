/*
 * Turns fieldIdParameter into an order statistic shown as a decimal tile field. The parameter is
 * parsed into an OrderStatisticType, which computes the statistic from the order that GetOrder
 * returns, and the statistic's built-in type is then mapped to a decimal field name.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderStatistics;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class StatisticTileFieldBuilder : OrderTileFieldBuilderBase
    {
        public override OrderTileFieldBuilderType Type => OrderTileFieldBuilderType.Statistic;

        public override async Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order)
        {
            OrderTileFieldBase field = null;
            // When Parse does not recognise the id it returns null, which leaves field null, so
            // callers must accept a null field instead of an exception.
            var statisticType = OrderStatisticType.Parse(fieldIdParameter);
            if (statisticType != null)
            {
                var statistic = statisticType.GetOrderStatistic(order.GetOrder());

                var fieldName = ConvertStatisticTypeToDecimalFieldName(statistic.Type);
                // This cast unboxes Value. It works when Value is null or a boxed Decimal, which
                // NumberOfEaches supplies through the Decimal constructor, but any other boxed
                // type such as Int32 throws InvalidCastException.
                var value = (decimal?)statistic.Value;
                field = new OrderTileDecimalField(fieldName, value);
            }

            return field;
        }

        /// <summary>
        /// Each listed built-in type maps to the decimal field of the same name, and any other
        /// value reaches NotSupportedException, so a new statistic type needs a case added here.
        /// </summary>
        private OrderTileDecimalFieldName ConvertStatisticTypeToDecimalFieldName(BuiltInOrderStatisticType statisticType)
        {
            switch (statisticType)
            {
                case BuiltInOrderStatisticType.NumberOfEaches: return OrderTileDecimalFieldName.NumberOfEaches;
                case BuiltInOrderStatisticType.TotalValueWithVAT: return OrderTileDecimalFieldName.TotalValueWithVAT;
                case BuiltInOrderStatisticType.TotalValueWithoutDiscountsAndVAT: return OrderTileDecimalFieldName.TotalValueWithoutDiscountsAndVAT;
                case BuiltInOrderStatisticType.TotalValueWithoutVAT: return OrderTileDecimalFieldName.TotalValueWithoutVAT;
                case BuiltInOrderStatisticType.TotalVolume: return OrderTileDecimalFieldName.TotalVolume;
                case BuiltInOrderStatisticType.TotalWeight: return OrderTileDecimalFieldName.TotalWeight;
                case BuiltInOrderStatisticType.TotalWeightNetto: return OrderTileDecimalFieldName.TotalWeightNetto;
                case BuiltInOrderStatisticType.TotalVAT: return OrderTileDecimalFieldName.TotalVAT;
            }

            // Any built-in type without a case above ends here.
            throw new NotSupportedException();
        }
    }
}
