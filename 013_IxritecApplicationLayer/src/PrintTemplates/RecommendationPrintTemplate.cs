/*
 * Wraps a business-layer recommendation print template. The base class exposes the common
 * properties, and the typed field returns the same object to internal code without a cast.
 */
using BlRecommendationPrintTemplate=Ixritec.BusinessLayer.PrintTemplates.RecommendationPrintTemplate;

namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class RecommendationPrintTemplate : PrintTemplate
    {
        private readonly BlRecommendationPrintTemplate _recommendationPrintTemplate;
        
        internal RecommendationPrintTemplate(BlRecommendationPrintTemplate recommendationPrintTemplate) : base(recommendationPrintTemplate)
        {
            _recommendationPrintTemplate = recommendationPrintTemplate;
        }

        internal BlRecommendationPrintTemplate BlRecommendationPrintTemplate => _recommendationPrintTemplate;
    }
}
