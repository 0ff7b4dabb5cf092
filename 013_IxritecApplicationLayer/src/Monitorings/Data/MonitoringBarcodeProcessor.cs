/*
 * Turns barcode scans into answers on a monitoring's products. GetBarcodeScanResult loads the
 * products that carry the barcode and maps them to editable monitoring products plus their list
 * index. ProcessItemAsync answers the scanner-enabled questions at once when the product is in the
 * answer's current list. Otherwise it raises ConfirmedNeeded with a callback that answers and then
 * raises ResetFilterRequest. Additional products that are not yet added are added before
 * answering, and the confirmation and reset events are posted to the UI context.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Barcodes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.BusinessLayer.Products;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using System;

namespace Ixritec.ApplicationLayer.Monitorings.Data
{
    public class MonitoringBarcodeProcessor : CollectionBarcodeProcessor<EditableMonitoringProductArgs>
    {
        /// <summary>
        /// Source of both the current product list presenter and the full monitoring product list;
        /// every lookup and answer goes through it.
        /// </summary>
        private readonly EditableMonitoringAnswer _editableMonitoringAnswer;
        /// <summary>
        /// Created on the first barcode lookup and reused afterwards; each lookup reloads it with a
        /// new filter, so its contents reflect only the latest scan.
        /// </summary>
        private ProductCollection _productsCollection;

        /// <summary>
        /// Reads the scanner, audio player and monitoring module flag from
        /// ApplicationSessionContext.Instance, so that context must be initialized before a
        /// processor is built.
        /// </summary>
        internal MonitoringBarcodeProcessor(EditableMonitoringAnswer editableMonitoringAnswer)
            : base(ApplicationSessionContext.Instance.BarcodeScanner, ApplicationSessionContext.Instance.AudioPlayer, ApplicationSessionContext.Instance.OneCodebaseModulesConfiguration.IsMonitoringsModuleEnabled)
        {
            _editableMonitoringAnswer = editableMonitoringAnswer;
        }

        /// <summary>
        /// The argument is an action that reselects the scanned product through ResetFilter; it is
        /// raised only after a confirmed scan has been answered.
        /// </summary>
        public event EventHandler<Action> ResetFilterRequest;

        /// <summary>
        /// The argument performs the answering when invoked; if no handler is attached, a scan of a
        /// product outside the current list has no effect.
        /// </summary>
        public event EventHandler<Func<Task>> ConfirmedNeeded;

        public event EventHandler<EditableMonitoringProduct> ProductScannedInBackground;

        protected virtual void OnProductScannedInBackground(EditableMonitoringProduct e)
        {
            // Unlike the other two events, this one is invoked synchronously on whatever thread
            // finished answering and is not posted to the UI context.
            ProductScannedInBackground?.Invoke(this, e);
        }

        protected virtual void OnConfirmedNeeded(Func<Task> confirmedParameter)
        {
            // The handler is read once into a local, so the posted lambda uses the subscribers
            // present at call time.
            var handler = ConfirmedNeeded;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, confirmedParameter);
                });
            }
        }

        protected virtual void OnResetFilterRequest(Action e)
        {
            var handler = ResetFilterRequest;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, e);
                });
            }
        }

        protected override async Task ProcessItemAsync(EditableMonitoringProductArgs product)
        {
            // Products already in the answer's current list are answered immediately, without
            // confirmation and without a filter reset.
            if (ExistProductInCurrentCollectionAsync(product.Product))
            {
                // Short-circuit evaluation means the cast runs only once Type is Additional; an
                // added additional product is answered like an initial one, without AddAsync.
                if (product.Product.Type == EditableMonitoringProductType.Initial ||
                    (product.Product.Type == EditableMonitoringProductType.Additional && ((EditableAdditionalMonitoringProduct)product.Product).IsAdded))
                {
                    await SetAnswerInitialProductByScanner(product, false);
                }
                else
                {
                    // Every other case, such as an additional product whose IsAdded is false, goes
                    // through AddAsync first.
                    await SetAnswerAdditionalProductByScanner(product, false);
                }

                HandleOnSelectedItemChanged(product);
            }
            else if (product.Product.Type == EditableMonitoringProductType.Initial
                     || (product.Product.Type == EditableMonitoringProductType.Additional && ((EditableAdditionalMonitoringProduct)product.Product).IsAdded))
            {
                // For a product outside the current list nothing is answered yet; the work happens
                // only if a ConfirmedNeeded handler invokes the callback.
                OnConfirmedNeeded(() => SetAnswerInitialProductByScanner(product, true));
            }
            else
            {
                OnConfirmedNeeded(() => SetAnswerAdditionalProductByScanner(product, true));
            }
        }

        protected void ResetFilter(EditableMonitoringProductArgs product)
        {
            HandleOnSelectedItemChanged(product);
        }

        protected override async Task<BarcodeScanResult<EditableMonitoringProductArgs>> GetBarcodeScanResult(string barcode)
        {
            IEnumerable<Product> foundItems = await FindItemByBarcodeAsync(barcode) ?? Enumerable.Empty<Product>();
            var foundItemsList = foundItems.ToArray();

            // BarcodeFound depends only on the product lookup: if a barcode matches two products
            // but only one belongs to the monitoring, BarcodeFound is true and IdentifiedItems
            // holds one entry.
            var result = foundItemsList.Any()
                                                          ? new BarcodeScanResult<EditableMonitoringProductArgs>
                                                              {
                                                                  BarcodeFound = true,
                                                                  IdentifiedItems = await IdentifyItemsAsync(foundItemsList)
                                                              }
                                                          : new BarcodeScanResult<EditableMonitoringProductArgs> { BarcodeFound = false };
            return result;
        }

        private async Task<IEnumerable<Product>> FindItemByBarcodeAsync(string barcode)
        {
            var filter = new ProductCollectionFilterBuilder();
            filter.FilterProductsWithBarcode(barcode);
            filter.FilterNonComboProducts();

            IEnumerable<Product> result = null;

            // Loading runs inside CustomTaskScheduler.Schedule; result is assigned in the closure
            // and read only after the await completes.
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_productsCollection == null)
                    {
                        _productsCollection = new ProductCollection();
                    }

                    _productsCollection.LoadItems(filter);

                    // ToList copies the loaded items, so the returned list is not changed when the
                    // next scan reloads the shared collection.
                    result = _productsCollection.ToList();
                });

            return result;
        }

        private async Task<IEnumerable<EditableMonitoringProductArgs>> IdentifyItemsAsync(IEnumerable<Product> items)
        {
            // The full monitoring product list is fetched once per call and serves as the fallback
            // for products missing from the current presenter.
            EditableMonitoringProductListPresenter editableMonitoringProducts = await _editableMonitoringAnswer.GetAllProductsFromMonitoringAsync();
            var result = new List<EditableMonitoringProductArgs>();

            foreach (var product in items)
            {
                EditableMonitoringProduct editableProduct = null;
                int editableProductIndex = 0;

                // The current presenter is preferred; a product found there gets its index from
                // that presenter rather than from the full list.
                if (_editableMonitoringAnswer.EditableMonitoringProductListPresenter != null && _editableMonitoringAnswer.EditableMonitoringProductListPresenter.ContainsProduct(product))
                {
                    //this is done because when reading EMAR from SP the products contained in the monitoring lists might not be the same initial products - static products problem
                    //we should checl if the product is associated to our editableproductslist er
                    if (!_editableMonitoringAnswer.EditableMonitoringProductListPresenter.EditableMonitoringProducts.ContainsKey(product.ProductInternalId))
                    {
                        // Ensures the keyed entry exists before the dictionary indexer below,
                        // which would otherwise throw KeyNotFoundException for a product that
                        // ContainsProduct accepted.
                        await _editableMonitoringAnswer.EditableMonitoringProductListPresenter.AddProductsAsync(product);
                    }

                    editableProduct = _editableMonitoringAnswer.EditableMonitoringProductListPresenter.EditableMonitoringProducts[product.ProductInternalId];
                    editableProductIndex = _editableMonitoringAnswer.EditableMonitoringProductListPresenter.GetIndexPerProduct(editableProduct);
                }
                else if (editableMonitoringProducts.ContainsProduct(product))
                {
                    if (!editableMonitoringProducts.EditableMonitoringProducts.ContainsKey(product.ProductInternalId))
                    {
                        await editableMonitoringProducts.AddProductsAsync(product);
                    }

                    editableProduct = editableMonitoringProducts.EditableMonitoringProducts[product.ProductInternalId];
                    editableProductIndex = editableMonitoringProducts.GetIndexPerProduct(editableProduct);
                }

                // Products found in neither list are dropped, so the result can be shorter than
                // the input; the default index 0 is never emitted.
                if (editableProduct != null)
                {
                    result.Add(new EditableMonitoringProductArgs(editableProduct, editableProductIndex));
                }
            }

            return result;
        }

        /// <summary>
        /// This is synchronous despite its name. A null EditableMonitoringProductListPresenter
        /// counts as not containing the product.
        /// </summary>
        private bool ExistProductInCurrentCollectionAsync(EditableMonitoringProduct product)
        {
            var presenter = _editableMonitoringAnswer.EditableMonitoringProductListPresenter;
            return presenter != null && presenter.ContainsProduct(product.BlProduct);
        }

        private async Task SetAnswerInitialProductByScanner(EditableMonitoringProductArgs product, bool isResetFilterNeeded)
        {
            await AnswerQuestionByScanner(product);
            if (isResetFilterNeeded)
            {
                OnResetFilterRequest(() => ResetFilter(product));
            }
        }

        private async Task SetAnswerAdditionalProductByScanner(EditableMonitoringProductArgs product, bool isResetFilterNeeded)
        {
            var editableAdditionalMonitoringProduct = (EditableAdditionalMonitoringProduct)product.Product;
            // Adding is awaited before answering, so the answers are set on an added product; on
            // the direct path this runs for products whose IsAdded is false.
            await editableAdditionalMonitoringProduct.AddAsync();
            await AnswerQuestionByScanner(product);

            if (isResetFilterNeeded)
            {
                OnResetFilterRequest(() => ResetFilter(product));
            }
        }

        private async Task AnswerQuestionByScanner(EditableMonitoringProductArgs productArgs)
        {
            // Questions are handled in list order, each answer awaited before the next; only
            // questions with AnswerByScanner set are touched, and other data types are skipped.
            foreach (MonitoringQuestion question in productArgs.Product.MonitoringQuestions)
            {
                if (question.DataType == MonitoringQuestionDataType.Logical)
                {
                    var logicalQuestion = (LogicalMonitoringQuestion)question;
                    if (logicalQuestion.BlLogicalMonitoringQuestion.AnswerByScanner)
                    {
                        // Logical, distribution and out-of-stock questions are set to the
                        // question's PositiveValue, so repeated scans leave the answer unchanged.
                        await productArgs.Product.SetAnswerAsync(logicalQuestion, logicalQuestion.PositiveValue);
                    }
                }
                else if (question.DataType == MonitoringQuestionDataType.Distribution)
                {
                    var distributionQuestion = (DistributionMonitoringQuestion)question;
                    if (distributionQuestion.BlDistributionMonitoringQuestion.AnswerByScanner)
                    {
                        await productArgs.Product.SetAnswerAsync(distributionQuestion, distributionQuestion.PositiveValue);
                    }
                }
                else if (question.DataType == MonitoringQuestionDataType.Integer)
                {
                    var integerMonitoringQuestion = (IntegerMonitoringQuestion)question;
                    if (integerMonitoringQuestion.BlIntegerMonitoringQuestion.AnswerByScanner)
                    {
                        // Counting types add one per scan: no answer yet gives 1, and an existing
                        // 3 becomes 4.
                        int? currentValue = await productArgs.Product.GetAnswerAsync(integerMonitoringQuestion);

                        await productArgs.Product.SetAnswerAsync(integerMonitoringQuestion, currentValue.HasValue ? currentValue.Value + 1 : 1);
                    }
                }
                else if (question.DataType == MonitoringQuestionDataType.Decimal)
                {
                    var decimalMonitoringQuestion = (DecimalMonitoringQuestion)question;
                    if (decimalMonitoringQuestion.BlDecimalMonitoringQuestion.AnswerByScanner)
                    {
                        decimal? currentValue = await productArgs.Product.GetAnswerAsync(decimalMonitoringQuestion);

                        await productArgs.Product.SetAnswerAsync(decimalMonitoringQuestion, currentValue.HasValue ? currentValue.Value + decimal.One : decimal.One);
                    }
                }
                else if (question.DataType == MonitoringQuestionDataType.OutOfStock)
                {
                    var outOfStockMonitoringQuestion = (OutOfStockMonitoringQuestion)question;
                    if (outOfStockMonitoringQuestion.BlOutOfStockMonitoringQuestion.AnswerByScanner)
                    {
                        await productArgs.Product.SetAnswerAsync(outOfStockMonitoringQuestion, outOfStockMonitoringQuestion.PositiveValue);
                    }
                }
                else if (question.DataType == MonitoringQuestionDataType.Facings)
                {
                    var facingsMonitoringQuestion = (FacingsMonitoringQuestion)question;
                    if (facingsMonitoringQuestion.BlFacingsMonitoringQuestion.AnswerByScanner)
                    {
                        int? currentValue = await productArgs.Product.GetAnswerAsync(facingsMonitoringQuestion);

                        await productArgs.Product.SetAnswerAsync(facingsMonitoringQuestion, currentValue.HasValue ? currentValue.Value + 1 : 1);
                    }
                }
            }

            // Index is the value GetIndexPerProduct returned during identification; only -1 raises
            // ProductScannedInBackground, and only after every answer above is set.
            if (productArgs.Index == -1)
            {
                OnProductScannedInBackground(productArgs.Product);
            }
        }
    }
}
