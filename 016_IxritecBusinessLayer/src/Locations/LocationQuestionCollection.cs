/*
 * Holds the questions defined for the location's sales team, from LocationProductQuestion rows
 * keyed by LPQ_ID and ordered by sequence number. Each question is loaded through the repository
 * with the location, the element id and the current product id, which decide the answer it reads.
 * The product id can change after construction through SetLocationProductInternalId, which
 * LocationProduct calls when it receives its key.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Locations.Repository;

namespace Ixritec.BusinessLayer.Locations
{
    public class LocationQuestionCollection : BusinessObjectCollection<int, LocationQuestion>
    {
        internal LocationQuestionCollection(Location location, int? locationElementInternalId, int? locationProductInternalId) : base("LPQ_ID", "LocationProductQuestion", OnlySalesTeamStatament, new DbIntParameter("salesTeamId", location.SalesTeamInternalId))
        {
            _location = location;
            _locationElementInternalId = locationElementInternalId;
            SetItemsOrder(new SortingDescription(string.Format("{0}.{1}", "LocationProductQuestion", "LPQ_SequenceNumber"), SortingDirection.Ascending));
            _locationQuestionRepository = new Lazy<LocationQuestionRepository>(() => new LocationQuestionRepository());
            SetLocationProductInternalId(locationProductInternalId);
        }

        public LocationQuestion GetLocationQuestion(int locationQuestionInternalId)
        {
            return GetObjectByInternalId(locationQuestionInternalId);
        }

        public LocationQuestion GetLocationQuestionAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        internal void SetLocationProductInternalId(int? locationProductInternalId)
        {
            // Only questions loaded after this call use the new product id; question objects built
            // earlier keep the answer they already read.
            _locationProductInternalId = locationProductInternalId;
        }

        protected override LocationQuestion Load(int primaryKey)
        {
            // The repository builds the question from the location, the stored element id and the
            // current product id.
            return _locationQuestionRepository.Value.GetLocationQuestion(_location, _locationElementInternalId, _locationProductInternalId, primaryKey);
        }

        private const string OnlySalesTeamStatament = @"
         and LocationProductQuestion.ST_ID = @salesTeamId";
        private readonly Location _location;
        private readonly int? _locationElementInternalId;
        private readonly Lazy<LocationQuestionRepository> _locationQuestionRepository;

        private int? _locationProductInternalId;
    }
}
