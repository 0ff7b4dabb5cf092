/*
 * Represents one element recorded at a location, built on the definition it is an instance of, so
 * constructing it also runs the definition's codelist query. It owns a lazily built collection of
 * the products recorded under it. When the element's key is assigned, the key is passed down to
 * the product collection's filter and up to the parent collection so the parent can index the
 * element by that key.
 */
using System;

namespace Ixritec.BusinessLayer.Locations
{
    public class LocationElement : LocationElementDefinition
    {
        internal LocationElement(Location location, int locationElementDefinitionInternalId, int? locationElelementInternalId, LocationElementCollection parentLocationElementCollection) : base(locationElementDefinitionInternalId)
        {
            _locationElelementInternalId = locationElelementInternalId;
            _parentLocationElementCollection = parentLocationElementCollection;

            // The lambda reads the key field when it first runs, so a product collection built
            // after the key is assigned starts with the current key.
            _products = new Lazy<LocationProductCollection>(() => new LocationProductCollection(location, _locationElelementInternalId));
        }

        public int? LocationElelementInternalId
        {
            get => _locationElelementInternalId;

            internal set
            {
                _locationElelementInternalId = value;
                Products.SetDefaultCondition(_locationElelementInternalId);

                if (_parentLocationElementCollection != null)
                {
                    _parentLocationElementCollection.SetPrimaryKey(this);
                }
            }
        }

        public LocationProductCollection Products => _products.Value;

        private readonly Lazy<LocationProductCollection> _products;
        private readonly LocationElementCollection _parentLocationElementCollection;

        private int? _locationElelementInternalId;
    }
}
