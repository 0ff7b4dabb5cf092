namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    /// <summary>
    /// The enum should copy <see cref="Ixritec.BusinessLayer.Datacontract.Constants.ProductBoolAnswer"/> and go along with <see cref="Ixritec.ApplicationLayer.Documents.Orders.Filters.RelatedMonitoring.Conditions.SaleGoesDownMonitoringRelatedOrderProductCondition"/></summary>
    public enum MonitoringBoolAnswer
	{
		/// <summary>
		/// Members must stay in step with ProductBoolAnswer and with the sale-goes-down condition
		/// that consumes them.
		/// </summary>
		Yes,
		No,
		NotAnswered
	}
}
