namespace Ixritec.BusinessLayer.Monitorings
{
    using System;
    using Ixritec.BusinessLayer.Monitorings.Repository;
    using Ixritec.BusinessLayer.Products;

    /// <summary>
    /// The editable monitoring product brand.
    /// </summary>
    public class EditableMonitoringProductBrand : ProductBrand
    {
        #region Fields
        /// <summary>
        /// Repository and child collection are created on first use, so building a brand node costs
        /// nothing until it is read.
        /// </summary>
        private readonly Lazy<MonitoringProductBrandRepository> _repository;

        private readonly Lazy<EditableMonitoringProductBrandCollection> _monitoringProductBrandCollection;

        private readonly EditableMonitoringAnswer _monitoringAnswer;
        #endregion

        #region Constructors
        internal EditableMonitoringProductBrand(int productBrandInternalId, EditableMonitoringAnswer answer)
            : base(productBrandInternalId)
        {
            _repository = new Lazy<MonitoringProductBrandRepository>(() => new MonitoringProductBrandRepository());
            // Children are scoped by this brand id and the same monitoring answer.
            _monitoringProductBrandCollection = new Lazy<EditableMonitoringProductBrandCollection>(() => { return new EditableMonitoringProductBrandCollection(answer, productBrandInternalId); });

            _monitoringAnswer = answer;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the child brands.
        /// </summary>
        public EditableMonitoringProductBrandCollection MonitoringProductBrandChildren
        {
            get
            {
                return _monitoringProductBrandCollection.Value;
            }
        }

        /// <summary>
        /// Resolved on every access instead of being cached, so it always goes through the owning
        /// answer's current proxy.
        /// </summary>
        internal EditableMonitoringAnswerStorageProxy MonitoringAnswerStorageProxy
        {
            get
            {
                return _monitoringAnswer.GetMonitoringEditableAnswerStorageProxy();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The answer.</returns>
        public decimal? GetAnswer(ShareOfShelfMonitoringCategoryQuestion question)
        {
            return _repository.Value.GetAnswer(MonitoringAnswerStorageProxy, this.ProductBrandInternalId, this.BrandHierarchyInternalId, question);
        }

        /// <summary>
        /// Gets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The answer.</returns>
        public int? GetAnswer(FacingsMonitoringQuestion question)
        {
            return _repository.Value.GetAnswer(MonitoringAnswerStorageProxy, this.ProductBrandInternalId, this.BrandHierarchyInternalId, question);
        }

        /// <summary>
        /// Gets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The answer.</returns>
        public decimal? GetAnswer(LinearSpaceMonitoringQuestion question)
        {
            return _repository.Value.GetAnswer(MonitoringAnswerStorageProxy, this.ProductBrandInternalId, this.BrandHierarchyInternalId, question);
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        public void SetAnswer(FacingsMonitoringQuestion question, int? answer)
        {
            // Edit mode is checked here, before reaching the repository, for every brand-level
            // write.
            this.CheckIsOpenEditMonitoringAnswer();
            _repository.Value.SetAnswer(MonitoringAnswerStorageProxy, this, question, answer);
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        public void SetAnswer(LinearSpaceMonitoringQuestion question, decimal? answer)
        {
            this.CheckIsOpenEditMonitoringAnswer();
            _repository.Value.SetAnswer(MonitoringAnswerStorageProxy, this, question, answer);
        }

        /// <summary>
        /// Gets the <see cref="MonitoringQuestionValidation"/> for <see cref="MonitoringQuestion"/> and the <see cref="ProductBrandInternalId"/>.
        /// </summary>
        /// <param name="question">The question for validation.</param>
        /// <param name="totalSpaceValue">The total space value.</param>
        /// <returns>The <see cref="MonitoringQuestionValidation"/>.</returns>
        public MonitoringQuestionValidation Validate(MonitoringQuestion question, decimal totalSpaceValue)
        {
            // The caller supplies the total space that the brand value is validated against.
            return this.MonitoringAnswerStorageProxy.GetQuestionBrandValidationResult(question, this.ProductBrandInternalId, this.BrandHierarchyInternalId, totalSpaceValue);
        }

        /// <summary>
        /// Gets the <see cref="MonitoringAnswerValidation"/> for this brand node.
        /// </summary>
        /// <returns>
        /// The <see cref="MonitoringAnswerValidation"/>.
        /// </returns>
        public MonitoringAnswerValidation GetBrandValidationResult()
        {
            return MonitoringAnswerStorageProxy.GetBrandNodeValidationResult(ProductBrandInternalId, BrandHierarchyInternalId);
        }

        /// <summary>
        /// Gets the <see cref="MonitoringAnswerValidation"/> for the dependent brands of this brand product.
        /// </summary>
        /// <returns>
        /// The <see cref="MonitoringAnswerValidation"/>.
        /// </returns>
        public MonitoringAnswerValidation GetSubBrandsValidationResult()
        {
            return this.MonitoringAnswerStorageProxy.GetBrandSubNodesValidationResult(this.ProductBrandInternalId, this.BrandHierarchyInternalId);
        }

        /// <summary>
        /// Gets the <see cref="MonitoringAnswerValidation"/> for the dependent products of this brand product.
        /// </summary>
        /// <returns>
        /// The <see cref="MonitoringAnswerValidation"/>.
        /// </returns>
        public MonitoringAnswerValidation GetBrandProductsValidationResult()
        {
            return this.MonitoringAnswerStorageProxy.GetBrandProductsValidationResult(this.ProductBrandInternalId, this.BrandHierarchyInternalId);
        }

        /// <summary>
        /// Gets the product count in subtree.
        /// </summary>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int GetProductCountOfSubtree()
        {
            return _repository.Value.GetProductCountOfSubtree(this.MonitoringAnswerStorageProxy, this);
        }
        #endregion

        /// <summary>
        /// Internal write path for share of shelf values; it must follow the same edit-mode rule as
        /// the public setters.
        /// </summary>
        internal void SetAnswerFromDigitalMerchandising(ShareOfShelfMonitoringCategoryQuestion question, decimal? answer)
        {
            this.CheckIsOpenEditMonitoringAnswer();
            _repository.Value.SetAnswerFromDigitalMerchandising(MonitoringAnswerStorageProxy, this.ProductBrandInternalId, this.BrandHierarchyInternalId, question, answer);
        }

        #region Private Methods
        private void CheckIsOpenEditMonitoringAnswer()
        {
            // Thrown as InvalidOperationException with the same message as on the product side, so
            // callers can handle both in one place.
            if (!this.MonitoringAnswerStorageProxy.MonitoringAnswer.IsOpenEdit)
            {
                throw new InvalidOperationException("Monitoring answer is not in edit mode.");
            }
        }
        #endregion
    }
}
