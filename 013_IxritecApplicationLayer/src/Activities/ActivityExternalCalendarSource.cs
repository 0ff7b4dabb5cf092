/*
 * Base for external calendar sources of activities; subclasses supply the names and the
 * identifier, and two sources are equal when their UniqueIdentifier strings match.
 */
using Ixritec.ApplicationLayer.Core.ColorPalettes;

namespace Ixritec.ApplicationLayer.Activities
{
	public abstract class ActivityExternalCalendarSource : IActivitySource
	{
		public abstract string Name { get; }

		public abstract string SourceName { get; }

		public abstract string UniqueIdentifier { get; }

		public ColorPalette Collor { get; internal set; }

		public override bool Equals(object obj)
		{
			bool result = false;
			
			if (obj is ActivityExternalCalendarSource externalCalendarSource)
			{
				result = externalCalendarSource.UniqueIdentifier.Equals(UniqueIdentifier);
			}

			return result;
		}
	}
}
