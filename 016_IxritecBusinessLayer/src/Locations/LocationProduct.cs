/*
 * Represents a product recorded under one element of a location, adding a record key and lazily
 * built questions to the product that is loaded by its product id. Assigning the key passes it to
 * the question collection, so that answers load against it, and to the parent collection, so that
 * the product is indexed under that key.
 */
using System;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Locations
{
    public class LocationProduct : Product
    {
        internal LocationProduct(Location location, int? elementInternalId, int productId, int? locationProductInternalId, LocationProductCollection parentLocationProductCollection) : base(productId)
        {
            _locationProductInternalId = locationProductInternalId;
            _parentLocationProductCollection = parentLocationProductCollection;
            // The element id is fixed when the product is created, but the lambda reads the key
            // field only when it first runs, so it picks up a key that was assigned earlier.
            _questions = new Lazy<LocationQuestionCollection>(() => new LocationQuestionCollection(location, elementInternalId, _locationProductInternalId));
        }

        public int? LocationProductInternalId
        {
            get => _locationProductInternalId;

            internal set
            {
                _locationProductInternalId = value;
                Questions.SetLocationProductInternalId(_locationProductInternalId);

                if (_parentLocationProductCollection != null)
                {
                    _parentLocationProductCollection.SetPrimaryKey(this);
                }
            }
        }
        public LocationQuestionCollection Questions => _questions.Value;

        private readonly Lazy<LocationQuestionCollection> _questions;
        private readonly LocationProductCollection _parentLocationProductCollection;

        private int? _locationProductInternalId;
    }
}
