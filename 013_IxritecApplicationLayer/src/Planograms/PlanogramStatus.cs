/*
 * Planogram compliance with fixed codes; 0 means not yet evaluated.
 */
namespace Ixritec.ApplicationLayer.Planograms
{
	public enum PlanogramStatus
	{
		NotYetEvaluated = 0,
		Compliant = 1,
		NonCompliant = 2,
	}
}
