/*
 * Holds the elements recorded for one location, loaded from LocationDataElement rows keyed by
 * LDE_ID. The default condition joins each row to the location-element codelist by its type and
 * restricts rows to this location's id. New elements are inserted with no key and are indexed
 * through SetPrimaryKey once LocationElement receives its key. Loading by key first asks the
 * repository for the element's definition id, then builds the element, which reads its definition
 * from the codelist.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Locations.Repository;

namespace Ixritec.BusinessLayer.Locations
{
    public class LocationElementCollection : BusinessObjectCollection<int, LocationElement>
    {
        internal LocationElementCollection(Location location) : base("LDE_ID", "LocationDataElement")
        {
            _location = location;
            _elementDefinitions = new Lazy<LocationElementDefinitionCollection>(() => new LocationElementDefinitionCollection(location.SalesTeamInternalId));
            _locationElementRepository = new Lazy<LocationElementRepository>(() => new LocationElementRepository());
            SetDefaultCondition();
        }

        public bool IsReadOnly => _location.IsReadOnly;

        public LocationElement GetLocationElement(int locationElementInternalId)
        {
            return GetObjectByInternalId(locationElementInternalId);
        }

        public LocationElement GetLocationElementAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public LocationElement AddElement(LocationElementDefinition locationElementDefinition)
        {
            // Adding needs a writable location and items that are already loaded; otherwise
            // InvalidOperationException is thrown.
            if (IsReadOnly) throw new InvalidOperationException();
            if (!IsLoadedItems()) throw new InvalidOperationException();

            // The new element has a null key and this collection as its parent, so assigning its
            // key later registers it here under that key.
            var newElement = new LocationElement(_location, locationElementDefinition.LocationElementDefinitionInternalId, null, this);
            InsertItem(newElement);
            return newElement;
        }

        public void RemoveElement(LocationElement locationElement)
        {
            if (IsReadOnly) throw new InvalidOperationException();

            DeleteItem(locationElement);
        }

        public LocationElementDefinitionCollection ElementDefinitions => _elementDefinitions.Value;

        internal void SetDefaultCondition()
        {
            // The codelist join and the location filter are rebuilt from the location's current
            // id.
            ClearDefaultCondition();
            SetJoinConditionStatement(onlyCodelistElementStatement, 
                new DbIntParameter("@clIdElement", (int)CodelistItemId.LocationElement));

            AddDefaultCondition(OnlyLocationStatement, 
                new DbIntParameter("locationId", _location.LocationInternalId));
        }

        internal void SetPrimaryKey(LocationElement locationElement)
        {
            // An element with no key yet is skipped, because there is nothing to index it by.
            if (locationElement.LocationElelementInternalId != null)
            {
                SetPrimaryKey(locationElement, locationElement.LocationElelementInternalId.Value);
            }
        }

        protected override LocationElement Load(int primaryKey)
        {
            // A null location id is passed to the lookup as 0, and the lookup throws
            // RecordNotFoundException when no row matches the location and element pair. Loaded
            // elements get no parent, so a later key change does not re-index them here.
            return new LocationElement(_location,
                _locationElementRepository.Value.GetElementDefinitionInternalId(
                    _location.LocationInternalId.GetValueOrDefault(),
                    primaryKey), primaryKey, null);
        }

        /// <summary>
        /// Inner join on the codelist entry whose key equals the element's type, so rows whose type
        /// has no entry in the location-element codelist are left out.
        /// </summary>
        private const string onlyCodelistElementStatement = @"          
            join Codelist as CodelistElement
              on CodelistElement.CL_ID = @clIdElement
             and CodelistElement.CL_KEY = LocationDataElement.LDE_Type";

        private const string OnlyLocationStatement = @"
         and LocationDataElement.LD_ID = @locationId";

        private readonly Location _location;
        private readonly Lazy<LocationElementDefinitionCollection> _elementDefinitions;
        private readonly Lazy<LocationElementRepository> _locationElementRepository;
    }
}
