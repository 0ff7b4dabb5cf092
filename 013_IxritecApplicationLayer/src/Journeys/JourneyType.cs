namespace Ixritec.ApplicationLayer.Journeys
{
	// The arrangement of the items is meaningful for building a list of JourneyTypeData items

	public enum JourneyType
	{
		/// <summary>
		/// This order indexes the JourneyTypeData list.
		/// </summary>
		Business,
		Private
	}
}
