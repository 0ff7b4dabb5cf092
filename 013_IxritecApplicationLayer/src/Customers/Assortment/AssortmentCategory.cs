/*
 * Wraps a business-layer assortment category and keeps application-layer copies of its current and
 * initial typology. SetTypologyAsync writes the new typology to the business object on
 * CustomTaskScheduler. It then updates the cached value and raises TypologyChanged, which
 * AssortmentBanner forwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Customers.Assortment;
using BlAssortmentCategory = Ixritec.BusinessLayer.Customers.Assortment.AssortmentCategory;

namespace Ixritec.ApplicationLayer.Customers.Assortment
{
    public class AssortmentCategory
    {
        private readonly BlAssortmentCategory _assortmentCategory;
        private AssortmentTypology _typology;
        private AssortmentTypology _initialTypology;
        public event EventHandler TypologyChanged;
        /// <summary>
        /// A shared list passed in by the owning banner; every category of that banner gets the
        /// same list object.
        /// </summary>
        public IEnumerable<AssortmentTypology> AvailableTypologies;

        [SuppressMessage("Microsoft.Naming", "CA1719:ParameterNamesShouldNotMatchMemberNames", MessageId = "0#", Justification = "Bl naming is correct")]
        internal AssortmentCategory(BlAssortmentCategory assortmentCategory, IEnumerable<AssortmentTypology> availableTypologies)
        {
            this._assortmentCategory = assortmentCategory;
            this.AvailableTypologies = availableTypologies;
            // Both typologies are wrapped once here, and a null business typology stays null.
            // These wrappers are new instances, so matching them against AvailableTypologies
            // relies on AssortmentTypology.Equals comparing internal ids.
            this._typology = this._assortmentCategory.AssortmentTypology != null ? new AssortmentTypology(this._assortmentCategory.AssortmentTypology) : null;
            this._initialTypology = this._assortmentCategory.InitialAssortmentTypology != null ? new AssortmentTypology(this._assortmentCategory.InitialAssortmentTypology) : null;
        } 

        public int AssortmentCategoryInternalId
        {
            get
            {
                return this._assortmentCategory.AssortmentCategoryInternalId;
            }
        }

        public string Name
        {
            get
            {
                return this._assortmentCategory.Name;
            }
        }
        /// <summary>
        /// Returns the cached wrapper, which only SetTypologyAsync updates; it is not read again
        /// from the business object.
        /// </summary>
        public AssortmentTypology Typology
        {
            get
            {
                return this._typology;
            }
        }
        public AssortmentTypology InitialTypology
        {
            get
            {
                return this._initialTypology;
            }
        }

        public async Task SetTypologyAsync(AssortmentTypology assortmentTypology)
        {
            await CustomTaskScheduler.Schedule(delegate
            {
                // Passing null clears the business typology.
                this._assortmentCategory.AssortmentTypology = assortmentTypology?.AssortmentTypologyBl;
            });
            this._typology = assortmentTypology; 
            // The event is raised after the await, so listeners see the business object already
            // updated.
            RaiseTypologyChangedEvent();
        }

        private void RaiseTypologyChangedEvent()
        {
            EventHandler handler = this.TypologyChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
