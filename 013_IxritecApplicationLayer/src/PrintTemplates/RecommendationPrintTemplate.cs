using BlReceivablePaymentPrintTemplate=Ixritec.BusinessLayer.PrintTemplates.RecommendationPrintTemplate;

namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class RecommendationPrintTemplate : PrintTemplate
    {
        /// <summary>
        /// The alias name says receivable payment, but it points to the business-layer
        /// recommendation template.
        /// </summary>
        private readonly BlReceivablePaymentPrintTemplate _recommendationPrintTemplate;
        
        internal RecommendationPrintTemplate(BlReceivablePaymentPrintTemplate recommendationPrintTemplate) : base(recommendationPrintTemplate)
        {
            _recommendationPrintTemplate = recommendationPrintTemplate;
        }

        internal BlReceivablePaymentPrintTemplate BlRecommendationPrintTemplate => _recommendationPrintTemplate;
    }
}
