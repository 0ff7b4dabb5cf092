/*
 * Immutable pair of a result type and a failure identifier, returned for each pre-edit check that
 * fails.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Campaigns
{
	public class CampaignValidationBeforeEditResult
	{
		internal CampaignValidationBeforeEditResult(
			ValidationResultType type, 
			CampaignValidationBeforeEditFailure identification)
		{
			Type = type;
			Identification = identification;
		}

		public ValidationResultType Type { get; }
		public CampaignValidationBeforeEditFailure Identification { get; }
	}
}
