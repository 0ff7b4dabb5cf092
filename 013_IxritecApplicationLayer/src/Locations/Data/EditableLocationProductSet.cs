namespace Ixritec.ApplicationLayer.Locations.Data
{
	// The arrangement of the items is meaningful for building a list of EditableLocationProductStatusImage items

	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Locations.Data.EditableLocationProductSet"/>
	/// </summary>
	public enum EditableLocationProductSet
	{
		/// <summary>
		/// This order indexes the EditableLocationProductStatusImage list, so the members must not
		/// be reordered.
		/// </summary>
		Available,
		Previous,
		Current
	}
}
