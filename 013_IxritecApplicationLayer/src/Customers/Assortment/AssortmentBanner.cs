/*
 * Wraps a business-layer assortment banner and exposes its categories, a change check and a save
 * request as asynchronous operations run on CustomTaskScheduler. GetCategoriesAsync builds
 * category wrappers that share one cached list of available typologies. It subscribes to each
 * category's TypologyChanged, and the banner re-raises those events as its own TypologyChanged
 * with itself as sender. Dispose, and each new GetCategoriesAsync call, drop the subscriptions to
 * the previous categories. SaveRequestAsync first checks for changed typologies and sends nothing
 * when there are none.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Customers.Assortment;
using BlAssortmentBanner = Ixritec.BusinessLayer.Customers.Assortment.AssortmentBanner;
using BlAssortmentCategory = Ixritec.BusinessLayer.Customers.Assortment.AssortmentCategory;
using BlAssortmentCategoryCollection = Ixritec.BusinessLayer.Customers.Assortment.AssortmentCategoryCollection;
using BlAssortmentTypology = Ixritec.BusinessLayer.Customers.Assortment.AssortmentTypology;
using BlAssortmentTypologyCollection = Ixritec.BusinessLayer.Customers.Assortment.AssortmentTypologyCollection;

namespace Ixritec.ApplicationLayer.Customers.Assortment
{
    public class AssortmentBanner : IDisposable
    {
        private readonly BlAssortmentBanner _assortmentBannerBl;
        /// <summary>
        /// Loaded on the first GetCategoriesAsync call and reused by later calls, so every category
        /// wrapper sees the same typology instances.
        /// </summary>
        private List<AssortmentTypology> _availableTypologies;
        /// <summary>
        /// Holds the categories from the latest GetCategoriesAsync call; it is null until the first
        /// call.
        /// </summary>
        private List<AssortmentCategory> _assortmentCategories;
        public event EventHandler TypologyChanged;

        internal AssortmentBanner(BlAssortmentBanner assortmentBannerBl)
        {
            this._assortmentBannerBl = assortmentBannerBl;
        }

        public string Name
        {
            get { return this._assortmentBannerBl.Name; }
        }

        /// <summary>
        /// Only unsubscribes from category events; the business-layer banner is not released here.
        /// </summary>
        public void Dispose()
        {
            if (this._assortmentCategories != null)
            {
                foreach (AssortmentCategory assortmentCategory in this._assortmentCategories)
                {
                    assortmentCategory.TypologyChanged -= this.HandleOnAssortmentCategoryOnTypologyChanged;
                }
            }
        }

        /// <summary>
        /// The result is written inside the scheduled delegate and read only after the await, once
        /// the delegate has run.
        /// </summary>
        public async Task<bool> AreTypologiesChangedAsync()
        {
            bool result = false;

            await CustomTaskScheduler.Schedule(delegate
                                                {
                                                    result = this._assortmentBannerBl.IsTypologiesChanged();
                                                });

            return result;
        }

        public async Task<CollectionPresenter<AssortmentCategory>> GetCategoriesAsync()
        {
            // Unsubscribing first stops categories from an earlier load from forwarding events
            // after they are replaced.
            if (this._assortmentCategories != null)
            {
                foreach (AssortmentCategory assortmentCategory in this._assortmentCategories)
                {
                    assortmentCategory.TypologyChanged -= this.HandleOnAssortmentCategoryOnTypologyChanged;
                }
            }

            this._assortmentCategories = new List<AssortmentCategory>();
            await CustomTaskScheduler.Schedule(delegate
            {
                // Typologies are loaded once per banner instance, while categories are reloaded on
                // every call.
                if (this._availableTypologies == null)
                {
                    this._availableTypologies = new List<AssortmentTypology>();
                    BlAssortmentTypologyCollection assortmentTypologyCollection = this._assortmentBannerBl.AvailableTypologies;
                    assortmentTypologyCollection.LoadItems();
                    foreach (BlAssortmentTypology assortmentTypology in assortmentTypologyCollection)
                    {
                        this._availableTypologies.Add(new AssortmentTypology(assortmentTypology));
                    }
                }


                BlAssortmentCategoryCollection assortmentCategoryCollection = this._assortmentBannerBl.AssortmentCategories;
                assortmentCategoryCollection.LoadItems();

                foreach (BlAssortmentCategory blAssortmentCategory in assortmentCategoryCollection)
                {
                    // Each category receives the shared typology list as its available choices.
                    AssortmentCategory assortmentCategory = new AssortmentCategory(blAssortmentCategory, this._availableTypologies);
                    assortmentCategory.TypologyChanged += this.HandleOnAssortmentCategoryOnTypologyChanged;
                    this._assortmentCategories.Add(assortmentCategory);
                }
            });


            return new CollectionPresenter<AssortmentCategory>(this._assortmentCategories);
        }

        public async Task SaveRequestAsync(string note)
        {
            // Skips the save when the business layer reports no changed typologies. The request is
            // sent with the current session user's business user and the note.
            if (await this.AreTypologiesChangedAsync())
            {
                await CustomTaskScheduler.Schedule(() => this._assortmentBannerBl.SaveRequest(ApplicationSessionContext.Instance.CurrentUser.BlUser, note));
            }
        }

        private void HandleOnAssortmentCategoryOnTypologyChanged(object sender, EventArgs e)
        {
            // Copying the delegate to a local keeps an unsubscription between the null check and
            // the call from causing a null invocation.
            EventHandler handler = this.TypologyChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
