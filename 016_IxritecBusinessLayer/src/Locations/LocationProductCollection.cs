/*
 * Holds the products recorded under one element of one location, as LocationDataProductAnswer rows
 * keyed by LDPA_ID and filtered by location and element id. New products are inserted without a
 * key and are indexed through SetPrimaryKey once LocationProduct receives its key. When the owning
 * element's key changes, SetDefaultCondition swaps the filter and the element id that is used for
 * products added or loaded afterwards.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Locations.Repository;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Locations
{
    public class LocationProductCollection : BusinessObjectCollection<int, LocationProduct>
    {
        internal LocationProductCollection(Location location, int? locationElelementInternalId) : base("LDPA_ID", "LocationDataProductAnswer")
        {
            _location = location;
            _locationElelementInternalId = locationElelementInternalId;
            _locationProductRepository = new Lazy<LocationProductRepository>(() => new LocationProductRepository());

            SetDefaultCondition(locationElelementInternalId);
        }

        public bool IsReadOnly => _location.IsReadOnly;

        public LocationProduct GetLocationProduct(int locationProductInternalId)
        {
            return GetObjectByInternalId(locationProductInternalId);
        }

        public LocationProduct GetLocationProductAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public LocationProduct AddLocationProduct(Product product)
        {
            // Adding needs a writable location and items that are already loaded; otherwise
            // InvalidOperationException is thrown.
            if (IsReadOnly) throw new InvalidOperationException();
            if (!IsLoadedItems()) throw new InvalidOperationException();
            
            // The new product carries the current element id, which stays null until the owning
            // element has a key.
            var newProduct = new LocationProduct(_location, _locationElelementInternalId, product.ProductInternalId, null, this);
            InsertItem(newProduct);
            return newProduct;
        }

        public void RemoveLocationProduct(LocationProduct product)
        {
            if (IsReadOnly) throw new InvalidOperationException();

            DeleteItem(product);
        }

        internal void SetDefaultCondition(int? locationElelementInternalId)
        {
            // The element id is stored as well as filtered on, so Load and AddLocationProduct use
            // the same id as the query; for example, after the element gets key 42, new products
            // carry 42 and the rows are limited to LDE_ID 42.
            _locationElelementInternalId = locationElelementInternalId;
            ClearDefaultCondition();
            AddDefaultCondition(@"
         and LocationDataProductAnswer.LD_ID = @locationId
         and LocationDataProductAnswer.LDE_ID = @elementId", 
                new DbIntParameter("locationId", _location.LocationInternalId),
                new DbIntParameter("elementId", locationElelementInternalId));
        }

        internal void SetPrimaryKey(LocationProduct locationProduct)
        {
            // A product with no key yet is skipped, because there is nothing to index it by.
            if (locationProduct.LocationProductInternalId != null)
            {
                SetPrimaryKey(locationProduct, locationProduct.LocationProductInternalId.Value);
            }
        }

        protected override LocationProduct Load(int primaryKey)
        {
            // The element id and the location id are cast to int, so both must be set before
            // loading, or the cast throws InvalidOperationException. Loaded products get no
            // parent, so a later key change does not re-index them here.
            return new LocationProduct(_location, _locationElelementInternalId,
                _locationProductRepository.Value.GetProductInternalId(primaryKey, (int)_locationElelementInternalId,
                    (int)_location.LocationInternalId), primaryKey, null);
        }

        private const string OnlyLocationStatement = @"
         and LocationDataProductAnswer.LD_ID = @locationId";

        private const string OnlyElementStatement = @"
         and LocationDataProductAnswer.LDE_ID = @elementId";

        private readonly Location _location;
        private int? _locationElelementInternalId;
        private readonly Lazy<LocationProductRepository> _locationProductRepository;
    }
}
