namespace Ixritec.ApplicationLayer.Forms.Data
{
	// The arrangement of the items is meaningful for building a list of OrderCollectionActionData items

	public enum EditableFormQuestionCollectionAction
	{
		/// <summary>
		/// Positions are meaningful to the consuming list, so do not reorder the members.
		/// </summary>
		Add,
		Remove
	}
}
