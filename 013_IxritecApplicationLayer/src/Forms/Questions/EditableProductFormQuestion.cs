/*
 * Wraps a business-layer product question, exposing its answer and last answer as Product
 * wrappers, or null when unset. GetAvailableProductsAsync builds a list of products to choose
 * from. It starts from the product group restriction's products when one exists, sorts by name,
 * and adds category, full-text and sales-team filters only when each applies. It then loads the
 * matching ids into a ProductListPresenter. SetAnswerAsync stores the business product behind the
 * chosen wrapper, or null, and refreshes validation. Clear and copy-from-last both reuse that
 * path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    /// <summary>
    /// Represents editable product question.
    /// </summary>
    public class EditableProductFormQuestion : EditableFormQuestion
    {
        private readonly BusinessLayer.Forms.ProductFormQuestion _productFormQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;

        internal EditableProductFormQuestion(BusinessLayer.Forms.ProductFormQuestion productFormQuestion, EditableFormAnswer editableFormAnswer) : base(productFormQuestion, editableFormAnswer)
        {
            _productFormQuestion = productFormQuestion;
            _editableFormAnswer = editableFormAnswer;
        }

        #region Public properties

        /// <summary>
        /// Gets value that tells whether form question has been filled.
        /// </summary>
        public override bool IsFilled
        {
            // Filled simply means a product is set; there is no other condition.
            get { return _productFormQuestion.Answer != null; }
        }

        /// <summary>
        /// Gets value value that tells whether last answer is available or even allowed to use.
        /// </summary>
        public override bool IsLastAnswerAvailable
        {
            // Requires both the form-level permission and an existing last product.
            get { return _editableFormAnswer.FormDefinition.AllowUseHistoricalAnswer && _productFormQuestion.LastAnswer != null; }
        }

        /// <summary>
        /// Gets the answer.
        /// </summary>
        public Product Answer
        {
            get
            {
                Product answer = null;
                // A new wrapper is created on each read; null is returned when no product is set.
                if (_productFormQuestion.Answer != null)
                {
                    answer = new Product(_productFormQuestion.Answer);
                }
                return answer;
            }
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        public Product LastAnswer
        {
            get
            {
                Product answer = null;
                if (_productFormQuestion.LastAnswer != null)
                {
                    // Same null handling as Answer, applied to the historical product.
                    answer = new Product(_productFormQuestion.LastAnswer);
                }
                return answer;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets available products matching provided search text
        /// </summary>
        public async Task<ProductListPresenter> GetAvailableProductsAsync(string searchText)
        {
            // Assigned inside the scheduled action and read only after the await.
            var result = (ProductListPresenter)null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // Without a group restriction, a new ProductCollection is filtered and loaded
                // instead of the group's products.
                var blProducts = _productFormQuestion.ProductGroupRestriction != null ? _productFormQuestion.ProductGroupRestriction.Products : new BusinessLayer.Products.ProductCollection();

                BusinessLayer.Products.ProductSortingBuilder sortBuilder = new BusinessLayer.Products.ProductSortingBuilder();
                // Results are always ordered by product name, ascending.
                sortBuilder.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);

                BusinessLayer.Products.ProductCollectionFilterBuilder productsFilter = new BusinessLayer.Products.ProductCollectionFilterBuilder();
                // Each filter is added only when its input is present, so a question with no
                // restrictions and empty search text applies only the sales-team filter, if that
                // exists.
                if (_productFormQuestion.ProductCategoryRestriction != null)
                {
                    productsFilter.FilterProductsWhereCategoryIs(_productFormQuestion.ProductCategoryRestriction);
                }

                // Null, empty or whitespace-only search text adds no full-text filter; for
                // example, a search of three spaces behaves like no search.
                if (!String.IsNullOrWhiteSpace(searchText))
                {
                    productsFilter.FilterProductsUsingFulltext(searchText);
                }

                if (_editableFormAnswer.FormDefinition.FormDefinitionBl.SalesTeam != null)
                {
                    // The form definition's one sales team is passed as a single-element array.
                    productsFilter.FilterProductsForSalesTeams(new[] { _editableFormAnswer.FormDefinition.FormDefinitionBl.SalesTeam });
                }

                // LoadItems takes the filter and the sorting and returns ids, which are
                // materialised with ToList and handed to the presenter together with the
                // collection.
                var productIds = blProducts.LoadItems(productsFilter, sortBuilder);
                result = new ProductListPresenter(blProducts, true, productIds.ToList());
            });

            return result;
        }

        /// <summary>
        /// Sets answer.
        /// </summary>
        public async Task SetAnswerAsync(Product product)
        {
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    // Null clears the answer, after which IsFilled is false and Answer returns
                    // null.
                    if (product == null)
                    {
                        _productFormQuestion.Answer = null;
                    }
                    else
                    {
                        _productFormQuestion.Answer = product.BlProduct;
                    }
                });
            // Runs after the new product is stored, so validation reflects it.
            await UpdateFailedAnswerValidationResult();
        }

        /// <summary>
        /// Clears answer.
        /// </summary>
        public async Task ClearAnswerAsync()
        {
            await SetAnswerAsync(null);
        }

        /// <summary>
        /// Copy answer from last answer.
        /// </summary>
        public async Task CopyAnswerFromLastAnsweAsync()
        {
            // When no last answer exists, LastAnswer is null, so this clears the current answer.
            await SetAnswerAsync(LastAnswer);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Delegates straight to the business object, without the scheduler and without refreshing
        /// the validation result.
        /// </summary>
        internal void CopyAnswerFromLastAnswer()
        {
            _productFormQuestion.CopyLastAnswer();
        }

        #endregion
    }
}
