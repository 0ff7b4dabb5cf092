/*
 * Defines a closed set of named choices for how many previous ordered quantities are kept: none,
 * one, two or three. The abstract base creates one singleton per subtype and registers all four in
 * PossibleInstances, which is inherited from NamedInstance, from its static constructor. Parse
 * looks a configured name up among them, and each subtype reports its count through
 * GetPreviousOrderedQuantitiesCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Configurations;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.HistoricalOrderedQuantities
{
    abstract class HistoricalOrderedQuantitiesType : NamedInstance<HistoricalOrderedQuantitiesType>
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so these instances
        /// already exist when they are added below.
        /// </summary>
        private static readonly NoneHistoricalOrderedQuantitiesType NoneHistoricalOrderedQuantitiesType = new NoneHistoricalOrderedQuantitiesType();
        private static readonly OneHistoricalOrderedQuantityType OneHistoricalOrderedQuantityType = new OneHistoricalOrderedQuantityType();
        private static readonly TwoHistoricalOrderedQuantitiesType TwoHistoricalOrderedQuantitiesType = new TwoHistoricalOrderedQuantitiesType();
        private static readonly ThreeHistoricalOrderedQuantitiesType ThreeHistoricalOrderedQuantitiesType = new ThreeHistoricalOrderedQuantitiesType();

        static HistoricalOrderedQuantitiesType()
        {
            PossibleInstances.Add(NoneHistoricalOrderedQuantitiesType);
            PossibleInstances.Add(OneHistoricalOrderedQuantityType);
            PossibleInstances.Add(TwoHistoricalOrderedQuantitiesType);
            PossibleInstances.Add(ThreeHistoricalOrderedQuantitiesType);
        }

        protected HistoricalOrderedQuantitiesType(string name) : base(name)
        {
                
        }

        /// <summary>
        /// Exposes the registered singletons, for example to list the valid configuration names.
        /// </summary>
        internal static IEnumerable<HistoricalOrderedQuantitiesType> Instances
        {
            get
            {
                return PossibleInstances;
            }
        }

        /// <summary>
        /// Matching ignores case, so "2historicalvalues" yields the Two type with count 2. An
        /// unknown or misspelled name returns null.
        /// </summary>
        internal static HistoricalOrderedQuantitiesType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The number of earlier ordered quantities for this choice: 0, 1, 2 or 3 across the four
        /// subtypes.
        /// </summary>
        internal abstract int GetPreviousOrderedQuantitiesCount();

    }

    class NoneHistoricalOrderedQuantitiesType : HistoricalOrderedQuantitiesType
    {
        internal NoneHistoricalOrderedQuantitiesType() : base("None")
        {

        }

        internal override int GetPreviousOrderedQuantitiesCount()
        {
            return 0;
        }
    }

    class OneHistoricalOrderedQuantityType : HistoricalOrderedQuantitiesType
    {
        /// <summary>
        /// This name is singular, unlike the plural names of the two- and three-value types, so a
        /// configuration has to use this exact spelling, case aside.
        /// </summary>
        internal OneHistoricalOrderedQuantityType() : base("1HistoricalValue")
        {

        }
        internal override int GetPreviousOrderedQuantitiesCount()
        {
            return 1;
        }
    }

    class TwoHistoricalOrderedQuantitiesType : HistoricalOrderedQuantitiesType
    {
        internal TwoHistoricalOrderedQuantitiesType() : base("2HistoricalValues")
        {

        }
        internal override int GetPreviousOrderedQuantitiesCount()
        {
            return 2;
        }
    }

    class ThreeHistoricalOrderedQuantitiesType : HistoricalOrderedQuantitiesType
    {
        internal ThreeHistoricalOrderedQuantitiesType() : base("3HistoricalValues")
        {

        }
        internal override int GetPreviousOrderedQuantitiesCount()
        {
            return 3;
        }
    }
}
