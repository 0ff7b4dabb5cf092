/*
 * Presents a product question's answer read-only, wrapping the business-layer product in an
 * application-layer Products.Product. A null answer means the question is unfilled.
 */
#region Using Directives


using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

#endregion

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyProductFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.ProductFormQuestion _productFormQuestion;
        
        internal ReadOnlyProductFormQuestion(BusinessLayer.Forms.ProductFormQuestion productFormQuestion)
            : base(productFormQuestion)
        {
            _productFormQuestion = productFormQuestion;
        }

        public override bool IsFilled
        {
            get { return (_productFormQuestion.Answer != null); }
        }
        public Products.Product Answer
        {
            get
            {
                // Each read builds a new Product wrapper, and null is returned when no product is
                // chosen, which matches IsFilled.
                Products.Product result = null;
                if (_productFormQuestion.Answer != null)
                {
                    result = new Products.Product(_productFormQuestion.Answer);
                }
                return result;
            }
        }
    }
}
