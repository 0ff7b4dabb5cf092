namespace Ixritec.ApplicationLayer.Documents.Orders.Data
{
	// The arrangement of the items is meaningful for building a list of OrderProductStatusImage items

	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Documents.Orders.Data.OrderDraftProductSet"/>
	/// </summary>
	public enum OrderDraftProductSet
	{
		/// <summary>
		/// This order indexes the OrderProductStatusImage list, so reordering mismatches the
		/// images. All is 0.
		/// </summary>
		All,
		Ordered,
		TemplateOrDraft
	}
}
