/*
 * Maps configured statistic names to built-in order statistics. The abstract base creates one
 * singleton per subtype and registers all eight in PossibleInstances from its static constructor,
 * and Parse finds one by name. GetOrderStatistic reads one total from the Order and wraps it in a
 * BuildInOrderStatistic tagged with the matching BuiltInOrderStatisticType. The volume and weight
 * types pass OrderStatisticValueType.Decimal explicitly, while the value and VAT types use the
 * two-argument constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Configurations;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderStatistics
{
    abstract class OrderStatisticType : NamedInstance<OrderStatisticType>
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so all eight instances
        /// exist when they are registered.
        /// </summary>
        static readonly TotalValueWithVAT TotalValueWithVAT = new TotalValueWithVAT();
        static readonly TotalValueWithoutVAT TotalValueWithoutVAT = new TotalValueWithoutVAT();
        static readonly TotalValueWithoutDiscountsAndVAT TotalValueWithoutDiscountsAndVAT = new TotalValueWithoutDiscountsAndVAT();
        static readonly TotalWeight TotalWeight = new TotalWeight();
        static readonly TotalWeightNetto TotalWeightNetto = new TotalWeightNetto();
        static readonly TotalVolume TotalVolume = new TotalVolume();
        static readonly NumberOfEaches NumberOfEaches = new NumberOfEaches();
        static readonly TotalVAT TotalVAT = new TotalVAT();


        static OrderStatisticType()
        {
            PossibleInstances.Add(TotalValueWithVAT);
            PossibleInstances.Add(TotalValueWithoutVAT);
            PossibleInstances.Add(TotalValueWithoutDiscountsAndVAT);
            PossibleInstances.Add(TotalWeight);
            PossibleInstances.Add(TotalWeightNetto);
            PossibleInstances.Add(TotalVolume);
            PossibleInstances.Add(NumberOfEaches);
            PossibleInstances.Add(TotalVAT);
        }

        protected OrderStatisticType(string name) : base(name)
        {

        }

        /// <summary>
        /// Exposes the registered singletons.
        /// </summary>
        internal static IEnumerable<OrderStatisticType> Instances 
        {
            get
            {
                return PossibleInstances;
            }
        }

        /// <summary>
        /// Matching ignores case; for example, "totalvat" yields the TotalVAT type. An unknown name
        /// returns null.
        /// </summary>
        internal static OrderStatisticType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds the statistic from the given order's current totals each time it is called;
        /// nothing is cached.
        /// </summary>
        internal abstract BuildInOrderStatistic GetOrderStatistic(Order order);

    }

    class TotalValueWithoutDiscountsAndVAT : OrderStatisticType
    {
        /// <summary>
        /// The configuration name says "WithoutDiscountsWithoutVAT" while the class says "AndVAT";
        /// Parse only accepts this string.
        /// </summary>
        internal TotalValueWithoutDiscountsAndVAT() : base("TotalValueWithoutDiscountsWithoutVAT")
        {

        }
        
        internal override BuildInOrderStatistic GetOrderStatistic(Order order)
        {
            // Uses the two-argument constructor, like the other value and VAT statistics.
            return new BuildInOrderStatistic(BuiltInOrderStatisticType.TotalValueWithoutDiscountsAndVAT, order.TotalValueWithoutDiscountsAndVAT);
        }
    }

    class TotalValueWithoutVAT : OrderStatisticType
    {
        internal TotalValueWithoutVAT() : base("TotalValueWithoutVAT")
        {

        }

        internal override BuildInOrderStatistic GetOrderStatistic(Order order)
        {
            return new BuildInOrderStatistic(BuiltInOrderStatisticType.TotalValueWithoutVAT, order.TotalValueWithoutVAT);
        }
    }


    class TotalValueWithVAT : OrderStatisticType
    {
        internal TotalValueWithVAT() : base("TotalValueWithVAT")
        {

        }

        internal override BuildInOrderStatistic GetOrderStatistic(Order order)
        {
            // The with-VAT statistic reads order.TotalValue, and the property name carries no VAT
            // suffix.
            return new BuildInOrderStatistic(BuiltInOrderStatisticType.TotalValueWithVAT, order.TotalValue);
        }
    }

    class TotalVAT : OrderStatisticType
    {
        internal TotalVAT() : base("TotalVAT")
        {

        }

        internal override BuildInOrderStatistic GetOrderStatistic(Order order)
        {
            // Reports only the VAT amount of the order.
            return new BuildInOrderStatistic(BuiltInOrderStatisticType.TotalVAT, order.TotalVAT);
        }
    }

    class TotalVolume : OrderStatisticType
    {
        internal TotalVolume() : base("TotalVolume")
        {

        }

        internal override BuildInOrderStatistic GetOrderStatistic(Order order)
        {
            // Volume states its value type as Decimal.
            return new BuildInOrderStatistic(BuiltInOrderStatisticType.TotalVolume, OrderStatisticValueType.Decimal, order.TotalVolume);
        }
    }

    class TotalWeight : OrderStatisticType
    {
        internal TotalWeight() : base("TotalWeight")
        {

        }

        internal override BuildInOrderStatistic GetOrderStatistic(Order order)
        {
            // TotalWeight reports the gross weight, while TotalWeightNetto below reports the net
            // weight.
            return new BuildInOrderStatistic(BuiltInOrderStatisticType.TotalWeight, OrderStatisticValueType.Decimal, order.GrossWeight);
        }
    }
    class TotalWeightNetto : OrderStatisticType
    {
        internal TotalWeightNetto() : base("TotalWeightNetto")
        {

        }

        internal override BuildInOrderStatistic GetOrderStatistic(Order order)
        {
            // Reads order.NettoWeight with the Decimal value type, like the other weight
            // statistic.
            return new BuildInOrderStatistic(BuiltInOrderStatisticType.TotalWeightNetto, OrderStatisticValueType.Decimal, order.NettoWeight);
        }
    }
}
