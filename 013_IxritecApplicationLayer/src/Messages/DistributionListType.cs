/*
 * A distribution list is either personal or global.
 */
namespace Ixritec.ApplicationLayer.Messages
{
	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Messages.DistributionListType"/>
	/// </summary>
	public enum DistributionListType
	{
		Personal,
		Global
	}
}
