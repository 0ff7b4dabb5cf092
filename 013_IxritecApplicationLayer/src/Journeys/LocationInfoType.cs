namespace Ixritec.ApplicationLayer.Journeys
{
	// The arrangement of the items is meaningful for building a list of LocationInfoType items
	public enum LocationInfoType
	{
		/// <summary>
		/// This order indexes the list of LocationInfoType items.
		/// </summary>
		Customer,
		Text,  
	}
}
