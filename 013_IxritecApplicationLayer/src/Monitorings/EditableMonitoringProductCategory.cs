/*
 * Wraps one business-layer monitoring product category for a monitoring answer, exposing its id
 * and name and building that category's editable products on request.
 * GetEditableMonitoringProductsAsync first unhooks the products from any earlier load and fetches
 * the answer's questions. Then, on the custom scheduler, it loads the answer's products through a
 * category filter and a name sort, and wraps each by type. Each wrapper is hooked through the
 * abstract hook methods. The latest list is kept so that the next load or Dispose can unhook it,
 * and subclasses decide what hooking means.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlMonitorings = Ixritec.BusinessLayer.Monitorings;
using Ixritec.ApplicationLayer.Monitorings.Questions;

namespace Ixritec.ApplicationLayer.Monitorings
{

    public abstract class EditableMonitoringProductCategory : IDisposable
    {

        private readonly BlMonitorings.EditableMonitoringProductCategory _editableMonitoringProductCategory;
        private readonly EditableMonitoringAnswer _editableMonitoringAnswer;

        /// <summary>
        /// Products from the latest load; null until the first load finishes. They are kept so they
        /// can be unhooked before a reload and on Dispose.
        /// </summary>
        private List<EditableMonitoringProduct> _products;

        internal EditableMonitoringProductCategory(
            BlMonitorings.EditableMonitoringProductCategory editableMonitoringProductCategory,
            EditableMonitoringAnswer editableMonitoringAnswer)
        {
            _editableMonitoringProductCategory = editableMonitoringProductCategory;
            _editableMonitoringAnswer = editableMonitoringAnswer;
        }

        public int ProductCategoryInternalId =>
            _editableMonitoringProductCategory.ProductCategoryInternalId;

        public string Name => _editableMonitoringProductCategory.Name;

        /// <summary>
        /// Compares by internal id only; a null category gives false instead of throwing.
        /// </summary>
        public bool EqualsProductCategory(Products.ProductCategory productCategory)
        {
            var retVal = false;
            if (productCategory != null)
                retVal = _editableMonitoringProductCategory.ProductCategoryInternalId ==
                         productCategory.BlProductCategory.ProductCategoryInternalId;
            return retVal;

        }

        protected async Task<CollectionPresenter<EditableMonitoringProduct>> GetEditableMonitoringProductsAsync()
        {

            // Releases the previous load's products first, so a reload does not leave the old ones
            // hooked alongside the new ones.
            UnhookProducts();

            var products = new List<EditableMonitoringProduct>();
            // Questions are fetched once, before the scheduled work, and the same result is handed
            // to every product wrapper built below.
            var monitoringQuestions = await _editableMonitoringAnswer.GetQuestionsAsync();


            // Restricts the load to products of this category and to those the filter builder
            // treats as in the monitoring.
            var monitoringProductCollectionFilterBuilder = new BlMonitorings.MonitoringProductCollectionFilterBuilder();
            monitoringProductCollectionFilterBuilder.FilterMonitoringProductsWhereCategoryIs(_editableMonitoringProductCategory);
            monitoringProductCollectionFilterBuilder.FilterMonitoringProductsInMonitoring();

            await CustomTaskScheduler.Schedule(() =>
            {
                var campaign = _editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringDefinition.Campaign;
                var salesTeam = _editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringDefinition.SalesTeam;

                var monitoringProductSortingBuilder = new BlMonitorings.MonitoringProductSortingBuilder();
                monitoringProductSortingBuilder.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);

                var monitoringProducts = _editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProducts;
                // Fills the answer's MonitoringProducts collection in ascending product-name
                // order, which becomes the order of the returned list.
                monitoringProducts.LoadItems(monitoringProductCollectionFilterBuilder, monitoringProductSortingBuilder);

                foreach (var monitoringProduct in monitoringProducts)
                {
                    EditableMonitoringProduct editableMonitoringProduct = null;
                    // Only Initial and Additional get a wrapper, and each cast relies on the
                    // business object's class matching its Type. For any other type the variable
                    // stays null, and that null is still hooked and added.
                    switch (monitoringProduct.Type)
                    {

                        case BlMonitorings.MonitoringProductType.Initial:
                            editableMonitoringProduct = new EditableInitialMonitoringProduct(
                                _editableMonitoringAnswer.BlobUploader,
                                (BlMonitorings.EditableInitialMonitoringProduct)monitoringProduct, monitoringQuestions,
                                _editableMonitoringAnswer.UpdateValidationStatus,
                                _editableMonitoringAnswer.BlCustomer,
                                campaign, salesTeam, _editableMonitoringAnswer);
                            break;
                        case BlMonitorings.MonitoringProductType.Additional:
                            editableMonitoringProduct = new EditableAdditionalMonitoringProduct(
                                _editableMonitoringAnswer.BlobUploader,
                                (BlMonitorings.EditableAdditionalMonitoringProduct)monitoringProduct, monitoringQuestions,
                                _editableMonitoringAnswer.UpdateValidationStatus,
                                _editableMonitoringAnswer.BlCustomer,
                                campaign, salesTeam, _editableMonitoringAnswer);
                            break;
                    }

                    HookProduct(editableMonitoringProduct);
                    products.Add(editableMonitoringProduct);
                }

                // Assigned only after every product is built and hooked, so this is exactly the
                // set the next UnhookProducts call releases.
                _products = products;
            });

            // Returns the same list instance that is stored in _products.
            return new CollectionPresenter<EditableMonitoringProduct>(products);



        }

        /// <summary>
        /// Subclasses attach to a product here. Every product hooked here is later passed to
        /// UnHookProduct on the next load or on Dispose.
        /// </summary>
        protected abstract void HookProduct(EditableMonitoringProduct product);

        protected abstract void UnHookProduct(EditableMonitoringProduct product);

        private void UnhookProducts()
        {
            if (_products != null)
            {
                foreach (var product in _products)
                    UnHookProduct(product);
            }
        }

        /// <summary>
        /// Only unhooks and leaves _products as it is, so calling Dispose again unhooks the same
        /// products again.
        /// </summary>
        public void Dispose()
        {
            UnhookProducts();
        }
    }
}
