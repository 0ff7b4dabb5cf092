/*
 * Presents a wholesaler question's answer read-only, wrapping the business-layer answer in an
 * application-layer Customers.Customer. A null answer means the question is unfilled.
 */
#region Using Directives


using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

#endregion

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyWholesalerFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.WholesalerFormQuestion _wholesalerFormQuestion;
        
        internal ReadOnlyWholesalerFormQuestion(BusinessLayer.Forms.WholesalerFormQuestion wholesalerFormQuestion)
            : base(wholesalerFormQuestion)
        {
            _wholesalerFormQuestion = wholesalerFormQuestion;
        }

        public override bool IsFilled
        {
            get { return (_wholesalerFormQuestion.Answer != null); }
        }
        public Customers.Customer Answer
        {
            get
            {
                // Each read builds a new Customer wrapper, so callers get a fresh instance each
                // time. The result is null when no wholesaler has been chosen, which matches
                // IsFilled.
                Customers.Customer result = null;
                if (_wholesalerFormQuestion.Answer != null)
                {
                    result = new Customers.Customer(_wholesalerFormQuestion.Answer);
                }
                return result;
            }
        }
    }
}
