/*
 * Holds one computed order statistic as a value stored as Object plus a tag naming its value type,
 * so statistics of different kinds share one shape. The base class keeps the pair,
 * BuildInOrderStatistic adds a built-in type identifier, and CustomOrderStatistic adds a text
 * label instead. Each class offers a Decimal constructor, which fixes the tag to Decimal and boxes
 * the number, and a general one that takes tag and value as given.
 */
using System;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderStatistics
{
    public abstract class OrderStatistic
    {
        private readonly OrderStatisticValueType _valueType;
        private readonly Object _value;

        internal OrderStatistic(Decimal value)
        {
            _valueType = OrderStatisticValueType.Decimal;
            _value = value;
        }

        /// <summary>
        /// Tag and value are stored unchecked, so callers must pass a value whose runtime type
        /// matches the tag.
        /// </summary>
        internal OrderStatistic(OrderStatisticValueType valueType, Object value)
        {
            _valueType = valueType;
            _value = value;
        }

        public OrderStatisticValueType ValueType => _valueType;

        public Object Value => _value;
    }

    public class BuildInOrderStatistic : OrderStatistic
    {
        internal BuildInOrderStatistic(BuiltInOrderStatisticType type, Decimal value) : base(value)
        {
            _type = type;
        }

        internal BuildInOrderStatistic(BuiltInOrderStatisticType type, OrderStatisticValueType valueType, Object value)
            : base(valueType, value)
        {
            _type = type;
        }

        private readonly BuiltInOrderStatisticType _type;

        public BuiltInOrderStatisticType Type => _type;
    }

    public class CustomOrderStatistic : OrderStatistic
    {
        internal CustomOrderStatistic(String text, Decimal value) : base(value)
        {
            _text = text;
        }

        internal CustomOrderStatistic(String text, OrderStatisticValueType valueType, Object value)
            : base(valueType, value)
        {
            _text = text;
        }

        private readonly String _text;

        public String Text => _text;
    }
}
