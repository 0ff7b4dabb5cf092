/*
 * Read-only wrapper over a business-layer location element definition. It passes through the
 * definition's internal id, name and trade-equipment flag, and it gives other application-layer
 * classes access to the wrapped object.
 */
using Ixritec.ApplicationLayer.Locations.Data;

namespace Ixritec.ApplicationLayer.Locations
{
    public class LocationElementDefinition
    {
        #region [Fields]
        private readonly Ixritec.BusinessLayer.Locations.LocationElementDefinition _locationElementDefinition;
        #endregion

        #region [Constructors]
        internal LocationElementDefinition(Ixritec.BusinessLayer.Locations.LocationElementDefinition locationElementDefinition)
        {
            this._locationElementDefinition = locationElementDefinition;
        }
        #endregion


        #region [Properties]
        public int LocationElementDefinitionInternalId
        {
            get
            {
                return this._locationElementDefinition.LocationElementDefinitionInternalId;
            }
        }

        public string Name
        {
            get
            {
                return this._locationElementDefinition.Name;
            }
        }

        public bool IsTradeEquipment
        {
            get
            {
                return this._locationElementDefinition.IsTradeEquipment;
            }
        }

        /// <summary>
        /// Internal so that only the application layer can reach the business object behind a
        /// definition.
        /// </summary>
        internal Ixritec.BusinessLayer.Locations.LocationElementDefinition BlLocationElementDefinition
        {
            get { return this._locationElementDefinition; }
        }
        #endregion
    }
}
