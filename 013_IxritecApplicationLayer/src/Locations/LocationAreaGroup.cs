/*
 * Wraps a business-layer group of location areas and exposes its name and its areas. The areas are
 * read on the scheduler and returned in a presenter, each wrapped as a new LocationArea.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Locations;

namespace Ixritec.ApplicationLayer.Locations
{
    public class LocationAreaGroup
    {
        private readonly Ixritec.BusinessLayer.Locations.LocationAreaGroup _locationAreaGroup;


        internal LocationAreaGroup(Ixritec.BusinessLayer.Locations.LocationAreaGroup locationAreaGroup)
        {
            this._locationAreaGroup = locationAreaGroup;
        }


        public string Name
        {
            get
            {
                return this._locationAreaGroup.Name;
            }
        }

        /// <summary>
        /// Calls LoadItems on every request, without first checking IsLoaded, and builds new
        /// LocationArea wrappers each time; callers compare areas with Equals, not by reference.
        /// </summary>
        public async Task<CollectionPresenter<LocationArea>> GetLocationAreasAsync()
        {
            List<LocationArea> locationAreas = new List<LocationArea>();
            await CustomTaskScheduler.Schedule(
                delegate()
                {
                    var locationAreaCollection = this._locationAreaGroup.LocationAreas;
                    locationAreaCollection.LoadItems();
                    foreach (Ixritec.BusinessLayer.Locations.LocationArea locationArea in locationAreaCollection)
                    {
                        locationAreas.Add(new LocationArea(locationArea));
                    }
                }
            );
            // Created after the scheduled work has finished, so the presenter sees the full list.
            return new CollectionPresenter<LocationArea>(locationAreas);
        }
    }
}
