/*
 * Thin wrapper over a business-layer location area. It exposes the area's name and compares areas
 * by LocationAreaInternalId, so two separately created wrappers of the same area are equal.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Locations
{
    public class LocationArea
    {
        private readonly Ixritec.BusinessLayer.Locations.LocationArea _locationArea;


        internal LocationArea(Ixritec.BusinessLayer.Locations.LocationArea locationArea)
        {
            this._locationArea = locationArea;
        }


        public string Name
        {
            get
            {
                return this._locationArea.Name;
            }
        }

        /// <summary>
        /// Returns false for null or for an object that is not a LocationArea; otherwise it
        /// compares only the internal ids.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            LocationArea locationArea = obj as LocationArea;
            if (locationArea != null)
            {
                if (this.BlLocationArea.LocationAreaInternalId == locationArea.BlLocationArea.LocationAreaInternalId)
                {
                    result = true;
                }
            }
            return result;
        }

        internal Ixritec.BusinessLayer.Locations.LocationArea BlLocationArea
        {
            get { return this._locationArea; }
        }
    }
}
