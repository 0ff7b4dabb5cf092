/*
 * Planogram evaluation result, where 0 means not yet evaluated.
 */
namespace Ixritec.BusinessLayer.Planograms
{
    public enum PlanogramStatus // Ensure matches PlanogramCore.PlanogramCoreEvaluationResult
    {
        NotYetEvaluated = 0,
        Compliant = 1,
        NonCompliant = 2
    }
}
