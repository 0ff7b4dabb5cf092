/*
 * Abstract base for a location seen through the application layer, wrapping one business-layer
 * location. Subclasses decide whether the location is read-only and supply its product, POS
 * material and element counts. The base exposes the creation date, the area and the photo, and
 * treats two locations as equal when their LocationInternalId values match. The list presenters
 * rely on that equality when they call Remove on their lists.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Locations.Data;
using Ixritec.BusinessLayer.Locations;

namespace Ixritec.ApplicationLayer.Locations
{
    public abstract class Location
    {
        /// <summary>
        /// The wrapped business location; every member below reads from it.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Locations.Location _location;

        /// <summary>Indicates whether this instance is read-only.</summary>
        public abstract bool IsReadOnly { get; }
        /// <summary>Returns the number of products that this location has.</summary>
        public abstract Task<int> GetProductsCountAsync();
        public abstract Task<int> GetPOSMaterialsCountAsync();
        public abstract Task<int> GetElementsCountAsync();
        public abstract Task<CollectionPresenter<LocationPOSMaterial>> GetPOSMaterialsAsync();
        
        
        internal Location(Ixritec.BusinessLayer.Locations.Location location)
        {
            this._location = location;
        }

        #region [Properties]
        public Nullable<DateTime> DateCreated
        {
            get
            {
                return this._location.DateCreated;
            }
        }

        internal Ixritec.BusinessLayer.Locations.Location BlLocation
        {
            get { return this._location; }
        }
        #endregion

        #region [Methods]
        /// <summary>
        /// Returns null when the business location has no area; otherwise it returns a new wrapper
        /// on each call.
        /// </summary>
        public async Task<LocationArea> GetLocationAreaAsync()
        {
            LocationArea locationArea = null;
            await CustomTaskScheduler.Schedule(
                delegate()
                {
                    if (this._location.Area != null)
                    {
                        locationArea = new LocationArea(this._location.Area);
                    }
                }
            );
            return locationArea;
        }

        /// <summary>
        /// Compares only LocationInternalId, so a read-only and an editable wrapper of the same
        /// location are equal; null or a non-Location argument gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            Location location = obj as Location;
            if (location != null)
            {
                if (location.BlLocation.LocationInternalId == this._location.LocationInternalId)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the stored photo named by the business location's PhotoName.
        /// </summary>
        public async Task<BlobFile> GetPhotoAsync()
        {
            return await BlobFile.LoadExistingFileAsync(this._location.PhotoName, true);
        }
        #endregion
    }
}
