using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Locations;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Locations
{
    /// <summary>
    /// Application-layer view of a location element whose product list can be changed; additions
    /// and removals are written to the business-layer element and reported to listeners.
    /// </summary>
    public class EditableLocationElement : LocationElement
    {
        #region [Fields]
        private readonly Ixritec.BusinessLayer.Locations.LocationElement _editableLocationElement;
        /// <summary>
        /// Null until first needed, then filled once by GetProducts and kept in step with the
        /// business-layer product collection by the add and remove methods.
        /// </summary>
        private List<EditableLocationProduct> _editableLocationProducts;
        #endregion

        #region [Constructor/s]
        internal EditableLocationElement(Ixritec.BusinessLayer.Locations.LocationElement locationElement) : base(locationElement)
        {
            _editableLocationElement = locationElement;
        }
        #endregion

        #region [Properties]
        /// <summary>
        /// Event that is raised when a new product has been added in the collection of location products that belong to this location element.
        /// </summary>
        public event EventHandler<Core.CollectionItemAddEventArgs<EditableLocationProduct>> LocationProductAdded;

        /// <summary>
        /// Event that is raised when a product has been removed from the collection of location products that belong to this location element.
        /// </summary>
        public event EventHandler<Core.CollectionItemRemoveEventArgs<EditableLocationProduct>> LocationProductRemoved;

        /// <summary>Indicates whether this instance is read-only.</summary>
        ///<return>true if this instance is read-only; otherwise, false.</return>
        ///<remarks>An editable instance cannot be read-only.</remarks>
        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region [Methods]
        // Overrides

        /// <summary>Returns the number of products that belongs to this location element</summary>
        public override async Task<int> GetProductsCountAsync()
        {
            int productsCount = 0;
            // Before the list is built, the count comes straight from the business-layer
            // collection, so asking for the count does not cost the product catalogue query that
            // GetProducts runs.
            if (this._editableLocationProducts == null)
            {
                await CustomTaskScheduler.Schedule(
                    delegate
                    {
                        LocationProductCollection productCollection = this._editableLocationElement.Products;
                        if (!productCollection.IsLoaded)
                        {
                            productCollection.LoadItems();
                        }
                        productsCount = productCollection.Count();
                    }
                );
            }
            else
            {
                productsCount = this._editableLocationProducts.Count();
            }
            return productsCount;
        }

        /// <summary>Returns the collection of products that belong to this location element</summary>
        public async Task<CollectionPresenter<EditableLocationProduct>> GetProductsAsync()
        {
            // The list is built once on the scheduler; later calls reuse it, so every presenter
            // returned wraps the same list instance.
            await CustomTaskScheduler.Schedule(
                delegate
                {
                    if (this._editableLocationProducts == null)
                    {
                        this._editableLocationProducts = this.GetProducts();
                    }
                }
            );

            return new CollectionPresenter<EditableLocationProduct>(this._editableLocationProducts);
        }

        /// <summary>
        /// Adds the product to the collection of location products for this instance of the <see cref="EditableLocationElement"/> class.
        /// </summary>
        /// <param name="editableLocationProduct">An instance of <see cref="EditableLocationProduct"/> class to add to the location element.</param>
        public async Task<EditableLocationProduct> AddProductAsync(EditableLocationProduct editableLocationProduct)
        {
            await CustomTaskScheduler.Schedule(
                delegate
                {
                    // The list must exist before the duplicate check below, otherwise a product
                    // already stored on the element could be added a second time.
                    if (this._editableLocationProducts == null)
                    {
                        this._editableLocationProducts = this.GetProducts();

                    }
                    // Uses EditableLocationProduct.Equals, which compares product ids, so a
                    // product already in the list is left alone and no event is raised.
                    if (this._editableLocationProducts.All(x => !x.Equals(editableLocationProduct)))
                    {
                        int newIndex;
                        Ixritec.BusinessLayer.Locations.LocationProduct blLocationProduct = this._editableLocationElement.Products.AddLocationProduct(editableLocationProduct.BlProduct);
                        // Setting this also clears the product's cached questions presenter, so
                        // its questions are read again from the new business-layer record.
                        editableLocationProduct.BlLocationProduct = blLocationProduct;
                        this._editableLocationProducts.Add(editableLocationProduct);
                        // The handler is copied to a local so a listener unsubscribing between the
                        // null check and the call cannot cause a null invocation.
                        EventHandler<Core.CollectionItemAddEventArgs<EditableLocationProduct>> onLocationProductAdded = this.LocationProductAdded;
                        if (onLocationProductAdded != null)
                        {
                            // The index is taken right after the add, so it is the new item's
                            // position; for example with three items before, the event reports
                            // index 3.
                            newIndex = this._editableLocationProducts.Count() - 1;
                            // Listeners are called on the UI context because this code runs on the
                            // scheduler, not on the UI thread.
                            ApplicationSessionContext.Instance.PostInUiContext(
                                delegate
                                    {
                                    onLocationProductAdded(this, new Core.CollectionItemAddEventArgs<EditableLocationProduct>(editableLocationProduct, newIndex));
                                }
                            );
                        }
                    }
                }
            );

            return editableLocationProduct;
        }

        /// <summary>
        /// Removes a product from the collection of location products for this instance of the <see cref="EditableLocationElement"/> class.
        /// </summary>
        /// <param name="editableLocationProduct">An instance of <see cref="EditableLocationProduct"/> class to remove from the location element.</param>
        public async Task RemoveProductAsync(EditableLocationProduct editableLocationProduct)
        {
            // Reads the list directly, so RemoveProductAsync expects the list to have been built
            // by GetProductsAsync or AddProductAsync first; a product not in the list gives -1 and
            // nothing is removed or reported.
            int oldIndex = -1;
            await CustomTaskScheduler.Schedule(
                delegate
                {
                    oldIndex = this._editableLocationProducts.IndexOf(editableLocationProduct);
                    if (oldIndex >= 0)
                    {
                        this._editableLocationElement.Products.RemoveLocationProduct(editableLocationProduct.BlLocationProduct);
                        // Clearing the link marks the product as no longer stored on this element
                        // and also drops its cached questions.
                        editableLocationProduct.BlLocationProduct = null;
                        this._editableLocationProducts.RemoveAt(oldIndex);
                    }
                }
            );

            EventHandler<Core.CollectionItemRemoveEventArgs<EditableLocationProduct>> onLocationProductRemoved = this.LocationProductRemoved;
            // The event fires only when something was actually removed, with the index the item
            // had before removal.
            if (oldIndex >= 0 && onLocationProductRemoved != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(
                    delegate
                        {
                        onLocationProductRemoved(this, new Core.CollectionItemRemoveEventArgs<EditableLocationProduct>(editableLocationProduct, oldIndex));
                    }
                );
            }
        }

        /// <summary>
        /// Builds the editable list by pairing each stored location product with its catalogue
        /// product, looked up among the products of the current user's default sales team.
        /// </summary>
        private List<EditableLocationProduct> GetProducts()
        {
            List<EditableLocationProduct> editableLocationProducts = new List<EditableLocationProduct>();
            ProductCollection productCollection = new ProductCollection();
            ProductCollectionFilterBuilder filterBuilder = new ProductCollectionFilterBuilder();
            filterBuilder.FilterProductsForSalesTeams(new[] { ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam });
            productCollection.LoadItems(filterBuilder);
            LocationProductCollection locationProductCollection = this._editableLocationElement.Products;
            if (!locationProductCollection.IsLoaded)
            {
                locationProductCollection.LoadItems();
            }
            foreach (Ixritec.BusinessLayer.Locations.LocationProduct locationProduct in locationProductCollection)
            {
                // The catalogue lookup is by internal id, so a stored product outside the user's
                // default sales team is paired with whatever GetProductByInternalId returns for a
                // missing id.
                editableLocationProducts.Add(new EditableLocationProduct(locationProduct, productCollection.GetProductByInternalId(locationProduct.ProductInternalId)));
            }
            return editableLocationProducts;
        }
        #endregion
    }
}
