/*
 * Holds a product chosen as the answer, stored in AnswerData as the product's internal id in
 * invariant format. On load, an id whose product no longer exists gives a null answer or null last
 * answer. The answer format can restrict the choice to a product category and a product group.
 * Both restrictions are read lazily from one shared AnswerFormatRepository, so the format is
 * parsed at most once. Setting or copying the answer follows the same refresh,
 * dependent-recalculation and temporary-save sequence as the other question types.
 */
namespace Ixritec.BusinessLayer.Forms
{
    using System;
    using System.Globalization;
    using Ixritec.BusinessLayer.Groups;
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Products;

    public class ProductFormQuestion : FormQuestion
    {
        private Product _answer;
        private readonly Lazy<ProductCategory> _productCategory;
        private readonly Lazy<ProductGroup> _productGroup;

        internal ProductFormQuestion(int formQuestionInternalId, 
                                     Forms.FormAnswer formAnswer) 
            : base(formQuestionInternalId, formAnswer)
        {
            {
                if (AnswerData != null)
                {
                    // The existence check runs first, so the stored id of a deleted product yields
                    // null.
                    _answer = Product.CheckIfExists(int.Parse(AnswerData)) ? new Product(int.Parse(AnswerData, CultureInfo.InvariantCulture)) : null;
                }
                if (LastAnswerData != null)
                {
                    LastAnswer = Product.CheckIfExists(int.Parse(LastAnswerData)) ? new Product(int.Parse(LastAnswerData, CultureInfo.InvariantCulture)) : null;
                }

                // Shared by both lazy restrictions below, and created only when one of them is
                // first read.
                var answerFormatRepository = new Lazy<AnswerFormatRepository>(() => new AnswerFormatRepository(this.AnswerFormat, 1, 14, 4, 1024));
                this._productCategory = new Lazy<ProductCategory>(() =>
                {
                    // No category id in the answer format means no category restriction, reported
                    // as null; the group below works the same way.
                    if (!answerFormatRepository.Value.ProductCategoryId.HasValue)
                    {
                        return null;
                    }
                    return new ProductCategory(answerFormatRepository.Value.ProductCategoryId.Value);
                });
                this._productGroup = new Lazy<ProductGroup>(() =>
                {
                    if (!answerFormatRepository.Value.ProductGroupId.HasValue)
                    {
                        return null;
                    }
                    return new ProductGroup(answerFormatRepository.Value.ProductGroupId.Value);
                });
            }
        }
        
        public Product Answer
        {
            get
            {
                return _answer;
            }
            set
            {
                SetAnswer(value);
                if (HasChildren)
                {
                    FormQuestionRepository.RefreshChildrens(this);
                }
                RecalculateDependentQuestions(true);
                UpdateTemporaryAnswer();
            }
        }

        private void SetAnswer(Product value)
        {
            _answer = value;
            // A product with internal id 42 is stored as "42"; null clears AnswerData.
            AnswerData = _answer == null  ? null : _answer.ProductInternalId.ToString(CultureInfo.InvariantCulture);
        }

        public Product LastAnswer { get; internal set; }

        public override FormQuestionType Type
        {
            get { return FormQuestionType.Product; }
        }

        public ProductCategory ProductCategoryRestriction 
        {
            get 
            { 
                return _productCategory.Value; 
            }
        }

        public ProductGroup ProductGroupRestriction
        {
            get { return _productGroup.Value; }
        }

        public void CopyLastAnswer()
        {
            CopyAnswerFromLastAnswer();
        }

        /// <summary>
        /// Copies LastAnswer only when the question is editable, LastAnswer is present and differs
        /// from the current answer, and the question is visible. The base step runs either way.
        /// </summary>
        internal override void CopyAnswerFromLastAnswer()
        {
            if (!IsReadOnly && LastAnswer != null && !LastAnswer.Equals(_answer) && Visible)
            {
                SetAnswer(LastAnswer);
                UpdateTemporaryAnswer();
                OnPropertyChanged("CopyAnswerFromLastAnswer");
            }
            base.CopyAnswerFromLastAnswer();
        }

        internal override void RemoveAnswer(bool allowedEventsChanged)
        {
            _answer = null;
            AnswerData = null;
            RecalculateDependentQuestions(allowedEventsChanged);
            UpdateTemporaryAnswer();
        }
    }
}
