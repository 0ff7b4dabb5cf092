/*
 * Marks activities that come from the database, using the fixed identifier "database".
 */
namespace Ixritec.ApplicationLayer.Activities
{
	public class ActivityDatabaseSource : IActivitySource
	{
		public string UniqueIdentifier => "database";
	}
}
