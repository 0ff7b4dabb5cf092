using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Locations
{
    /// <summary>
    /// Represents a specific location element that you have visited.
    /// Location element can be a cooler or a high refrigerator for example.
    /// </summary>
    public abstract class LocationElement
    {
        #region [Fields]
        private readonly Ixritec.BusinessLayer.Locations.LocationElement _locationElement;
        #endregion
        
        #region [Constructors]
        /// <summary>
        /// Keeps the business-layer element that Name, IsTradeEquipment and BlLocationElement read
        /// from.
        /// </summary>
        internal LocationElement(Ixritec.BusinessLayer.Locations.LocationElement locationElement)
        {
            this._locationElement = locationElement;
        }
        #endregion
        

        #region [Properties]
        public string Name
        {
            get
            {
                return this._locationElement.Name;
            }
        }

        /// <summary>
        /// Passed through from the business-layer element, like the definition's flag of the same
        /// name.
        /// </summary>
        public bool IsTradeEquipment
        {
            get
            {
                return this._locationElement.IsTradeEquipment;
            }
        }

        internal Ixritec.BusinessLayer.Locations.LocationElement BlLocationElement
        {
            get { return this._locationElement; }
        }

        /// <summary>Indicates whether this instance is read-only.</summary>
        public abstract bool IsReadOnly { get; }

        #endregion

        #region [Methods]
        /// <summary>Returns the number of products that belongs to this location element</summary>
        public abstract Task<int> GetProductsCountAsync();
        #endregion
    }
}
