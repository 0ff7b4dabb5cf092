/*
 * Holds the POS materials recorded at one location: the sales team's POS-material codelist
 * entries, narrowed by an inner join to those that have a LocationDataPOS row for this location.
 * It inherits keying, ordering and loading from the definition collection. It also exposes a
 * separate, lazily built definition collection for the same team without the location join, from
 * which new materials can be picked.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations
{
    public class LocationPOSMaterialCollection : LocationPOSMaterialDefinitionCollection
    {
        internal LocationPOSMaterialCollection(Location location) : base(location.SalesTeamInternalId)
        {
            _location = location;
            _locationPOSMaterialDefinitionCollection = new Lazy<LocationPOSMaterialDefinitionCollection>(() => new LocationPOSMaterialDefinitionCollection(_location.SalesTeamInternalId));
            SetDefaultCondition();
        }
        public bool IsReadOnly => _location.IsReadOnly;

        public void AddLocationPOSMaterial(LocationPOSMaterial posMaterial)
        {
            // Adding needs a writable location and items that are already loaded; otherwise
            // InvalidOperationException is thrown.
            if (IsReadOnly) throw new InvalidOperationException();
            if (!IsLoadedItems()) throw new InvalidOperationException();

            InsertItem(posMaterial);
        }

        public void RemoveLocationPOSMaterial(LocationPOSMaterial posMaterial)
        {
            if (IsReadOnly) throw new InvalidOperationException();

            DeleteItem(posMaterial);
        }

        public LocationPOSMaterialDefinitionCollection POSMaterialDefinitions => _locationPOSMaterialDefinitionCollection.Value;
        internal void SetDefaultCondition()
        {
            // The location filter is a join rather than a where condition, so codelist entries
            // with no LocationDataPOS row for this location, matched on LDP_Type, drop out of the
            // list.
            SetJoinConditionStatement(OnlyLocationStatement,
                new DbIntParameter("locationId", _location.LocationInternalId));
        }

        private const string OnlyLocationStatement = @"
         join LocationDataPOS 
           on LocationDataPOS.LD_ID = @locationId
          and LocationDataPOS.LDP_Type = Codelist.CL_KEY";

        private readonly Location _location;
        private readonly Lazy<LocationPOSMaterialDefinitionCollection> _locationPOSMaterialDefinitionCollection;
    }
}
