/*
 * Wraps a business-layer POS material assigned to a location and exposes its name. Equality and
 * hashing both use POSMaterialInternalId, so equal materials give equal hash codes and can be used
 * as keys in hash-based collections.
 */
using Ixritec.BusinessLayer.Locations;

namespace Ixritec.ApplicationLayer.Locations
{
    public class LocationPOSMaterial
    {
        private readonly Ixritec.BusinessLayer.Locations.LocationPOSMaterial _locationPOSMaterial;


        internal LocationPOSMaterial(Ixritec.BusinessLayer.Locations.LocationPOSMaterial locationPOSMaterial)
        {
            this._locationPOSMaterial = locationPOSMaterial;
        }


        #region [Properties]
        public string Name
        {
            get
            {
                return this._locationPOSMaterial.Name;
            }
        }

        internal Ixritec.BusinessLayer.Locations.LocationPOSMaterial BlLocationPOSMaterial
        {
            get { return this._locationPOSMaterial; }
        }
        #endregion
        
        #region [Methods]
        /// <summary>
        /// Null, or an object that is not a LocationPOSMaterial, gives false; otherwise only the
        /// two POSMaterialInternalId values are compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            LocationPOSMaterial otherPOSMaterial = obj as LocationPOSMaterial;
            if (otherPOSMaterial == null)
            {
                return false;
            }

            return this._locationPOSMaterial.POSMaterialInternalId == otherPOSMaterial.BlLocationPOSMaterial.POSMaterialInternalId;


        }

        /// <summary>
        /// Uses the same id as Equals, which keeps hashing consistent with equality.
        /// </summary>
        public override int GetHashCode()
        {
            return this._locationPOSMaterial.POSMaterialInternalId.GetHashCode();
        }
        #endregion
    }
}
