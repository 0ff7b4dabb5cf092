/*
 * Represents a territory chosen in a customer filter together with its filter type. It lets
 * callers walk down to subterritories and test parent-child relations. Only values of type
 * TerritoryFilterType.Territory have sub-choices or can contain children. CreateAsync builds a
 * value from an internal id by loading all territories on CustomTaskScheduler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Territories;
using BlTerritories = Ixritec.BusinessLayer.Territories;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public class TerritoryFilterValue
    {
        internal TerritoryFilterValue(Territory value, TerritoryFilterType type)
        {
            this.Territory = value;
            this.Type = type;
        }

        public Territory Territory { get; private set; }
        public TerritoryFilterType Type { get; private set; }

        public async Task<IEnumerable<TerritoryFilterValue>> GetSubterritoryChoices()
        {
            // Other filter types have no subterritories and get an empty array.
            if (this.Type == TerritoryFilterType.Territory)
            {
                // Children keep the Territory type, so each child can be expanded again by this
                // same method.
                return (await this.Territory.GetSubTerritoriesAsync()).Select(x => new TerritoryFilterValue(x, TerritoryFilterType.Territory));
            }

            return new TerritoryFilterValue[0];
        }

        /// <summary>
        /// True only when both values are of Territory type and Territory.HasParent reports this
        /// territory as a parent of the child's territory. A null child gives false.
        /// </summary>
        public bool ContainsChildChoice(TerritoryFilterValue child)
        {
            bool result = false;

            if (child != null)
            {
                if (child.Type == TerritoryFilterType.Territory)
                {
                    if (this.Type == TerritoryFilterType.Territory)
                    {
                        result = child.Territory.HasParent(this.Territory);
                    }
                }
            }

            return result;
        }

        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "value", Justification = "'Value' is far better identifier in this context then 'territoryValue'")]
        public static async Task<TerritoryFilterValue> CreateAsync(int territoryInternalId)
        {
            TerritoryFilterValue result = null;

            // Loads the full territory list to look up the id; an unknown id leaves the result
            // null.
            BlTerritories.TerritoryCollection allTerritoriesCollection = new BlTerritories.TerritoryCollection(false);
            await CustomTaskScheduler.Schedule(delegate
                            {
                                allTerritoriesCollection.LoadItems();
                                BlTerritories.Territory blTerritory = allTerritoriesCollection.GetTerritoryByInternalId(territoryInternalId);
                                if (blTerritory != null)
                                {
                                    result = new TerritoryFilterValue(new Territory(blTerritory), TerritoryFilterType.Territory);
                                }
                            });

            return result;
        }

        public override bool Equals(object obj)
        {
            TerritoryFilterValue value = obj as TerritoryFilterValue;
            // Both the territory and the type must match; object.Equals handles a null territory
            // on either side.
            return value != null && object.Equals(value.Territory, this.Territory) && object.Equals(value.Type, this.Type);
        }
    }
}
