namespace Ixritec.ApplicationLayer.Monitorings
{
	/// <summary>
	/// The arrangement of the items is meaningful for building a list of question definitions and therefore must correspond with the similar enumeration in App when defining the preinstalled question definitions in server-side SQL
	/// </summary>
	public enum MonitoringCategoryQuestionDataType
	{
		/// <summary>
		/// The explicit value 11 must match the server-side question definitions. Any other value
		/// is not a defined member.
		/// </summary>
		ShareOfShelf = 11
	}
}
