using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Territories;

namespace Ixritec.ApplicationLayer.Territories
{
    /// <summary>
    /// Spravuje data pro územního rajóna.
    /// </summary>
    public class Territory
    {
        /// <summary>
        /// Uchovává instanci třídy Territory z business vrstvy.
        /// </summary>
        private readonly BusinessLayer.Territories.Territory _territory;

        #region CONSTRUCTORS

        /// <summary>
        /// Inicializuje novou instanci třídy Territory.
        /// </summary>
        /// <param name="territory">Předaná instance třídy Territory z business vrstvy,
        /// od které se odvozují všechny vlastnosti, metody apod.</param>
        internal Territory(BusinessLayer.Territories.Territory territory)
        {
            _territory = territory;
        }

        #endregion

        #region METHODS
        /// <summary>
        /// Získá název území.
        /// </summary>
        public string Name => _territory.Name;

        /// <summary>
        /// Získá hierarchickou cestu od rootu k aktuálnímu území.
        /// </summary>
        public List<int> HierarchyPath => _territory.HierarchyPath;

        /// <summary>
        /// Předek zadané území?
        /// </summary>
        public bool HasParent(Territory territory)
        {
            // Compares the wrapped business-layer territories, so both arguments must wrap
            // non-null business instances.
            return _territory.HasParent(territory._territory);
        }

        /// <summary>
        /// Získá nadřízené území.
        /// </summary>
        public async Task<Territory> GetParentAsync()
        {
            Territory territory = null;

            // The business-layer access runs inside the scheduler; the result is captured in a
            // local and only read after the await completes.
            await CustomTaskScheduler.Schedule(() =>
            {
                var parentTerritory = _territory.ParentTerritory;
                if (parentTerritory != null)
                {
                    // Each call returns a new wrapper, so the callers compare territories with
                    // Equals rather than by reference.
                    territory = new Territory(parentTerritory);
                }
            });

            return territory;
        }

        /// <summary>
        /// Má podřízená území?
        /// </summary>
        public async Task<bool> HasSubTerritoriesAsync()
        {
            bool hasSubTerritories = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                // A null sub-territory collection counts as having no sub-territories rather than
                // as an error.
                if (_territory.Subterritories != null)
                {
                    var subterritoriesCollection = _territory.Subterritories;
                    // Any() runs on whatever LoadItems returns, not on the collection itself.
                    hasSubTerritories = subterritoriesCollection.LoadItems().Any();
                }
            });
            
            return hasSubTerritories;
        }

        /// <summary>
        /// Získá primárního uživatele území.
        /// </summary>
        public async Task<User> GetPrimaryUserAsync()
        {
            User user = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_territory.PrimaryUser != null)
                {
                    // A territory without a primary user yields null, not an empty user.
                    user = new User(_territory.PrimaryUser);
                }
            });

            return user;
        }

        /// <summary>
        /// Získá podřízená území.
        /// </summary>
        public async Task<CollectionPresenter<Territory>> GetSubTerritoriesAsync()
        {
            CollectionPresenter<Territory> collectionPresenter = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var subTerritories = new List<Territory>();

                // When the collection is null, the presenter is still created, over an empty list,
                // so callers never receive null.
                if (_territory.Subterritories != null)
                {
                    var businessSubTerritories = _territory.Subterritories;
                    // The items are loaded before enumeration; the Select then wraps each business
                    // territory in a new application-layer wrapper.
                    businessSubTerritories.LoadItems();
                    subTerritories = businessSubTerritories.Select(x => new Territory(x)).ToList();
                }

                collectionPresenter = new CollectionPresenter<Territory>(subTerritories);
            });

            return collectionPresenter;
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Získá instanci třídy Territory z business vrstvy.
        /// </summary>
        internal BusinessLayer.Territories.Territory BlTerritory => _territory;

        /// <summary>
        /// Získá interní identifikátor.
        /// </summary>
        public int TerritoryInternalId => _territory.TerritoryInternalId;

        #endregion

        /// <summary>
        /// Equality rests only on TerritoryInternalId, while GetHashCode is not overridden, so
        /// equal territories can hash differently in a dictionary or a set.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;

            var territory = obj as Territory;
            if (territory != null)
            {
                result = this.TerritoryInternalId == territory.TerritoryInternalId;
            }

            return result;
        }
    }
}
