/*
 * Immutable pair of a validation result type and the CampaignValidationFailure it identifies.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Campaigns
{
	public class CampaignValidationResult
	{
		internal CampaignValidationResult(ValidationResultType type, CampaignValidationFailure identification)
		{
			Type = type;
			Identification = identification;
		}

		public ValidationResultType Type { get; }
		public CampaignValidationFailure Identification { get; }
	}
}
