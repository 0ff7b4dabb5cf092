namespace Ixritec.ApplicationLayer.Monitorings
{
	// The arrangement of the items is meaningful for building a list of OrderProductStatusImage items and a list of EditableMonitoringProductAssortmentStatusImage items

	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Monitorings.MonitoringProductAssortmentStatus"/>
	/// </summary>
	public enum MonitoringProductAssortmentStatus
	{
		/// <summary>
		/// This order indexes both OrderProductStatusImage and
		/// EditableMonitoringProductAssortmentStatusImage. None is 0.
		/// </summary>
		None,
		Added,
		Removed
	}
}
