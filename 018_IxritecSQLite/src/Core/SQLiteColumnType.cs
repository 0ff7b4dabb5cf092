namespace Ixritec.SQLite.Core
{
	/// <summary>
	/// Storage classes of a column value as the native column type call returns them.
	/// </summary>
	public enum SQLiteColumnType
	{
		Integer = 1,
		Double = 2,
		Text = 3,
		Blob = 4,
		Null = 5
	}
}
