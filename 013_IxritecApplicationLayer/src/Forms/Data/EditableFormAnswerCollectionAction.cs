namespace Ixritec.ApplicationLayer.Forms.Data
{
	/// <summary>
	/// The enum is used as a parameter of <see cref="EditableFormAnswerChangedEventArgs"/>
	/// </summary>
	public enum EditableFormAnswerCollectionAction
	{
		/// <summary>
		/// Passed in EditableFormAnswerChangedEventArgs to tell which collection change occurred.
		/// </summary>
		Add,
		Remove,
        Change
	}
}
