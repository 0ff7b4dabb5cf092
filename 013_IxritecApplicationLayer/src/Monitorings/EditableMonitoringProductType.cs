/*
 * Tells whether a monitoring product was there initially or added later.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Monitorings.EditableMonitoringProductType"/>
	/// </summary>
	public enum EditableMonitoringProductType
	{
		Initial,
		Additional
	}
}
