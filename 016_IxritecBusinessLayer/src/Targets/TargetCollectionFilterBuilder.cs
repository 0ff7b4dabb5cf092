/*
 * Adds optional conditions on a definition's group to a target collection query, as SQL fragments
 * that begin with and.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Targets
{
	public class TargetCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
	{
		public void FilterTargetFromGroup(CodelistItem group)
		{
			// Compares the group's CodelistItemInternalId with TargetDef.TAD_Group.
			AddFilter(new Filter(OnlyGroupStatement, new DbIntParameter("groupId", group.CodelistItemInternalId)));
		}

		public void FilterTargetWithoutGroup()
		{
			// Keeps only targets whose definition has no group.
			AddFilter(new Filter(OnlyWithoutGroupStatement));
		}

		private const string OnlyGroupStatement = @"
         and TargetDef.TAD_Group = @groupId";

		private const string OnlyWithoutGroupStatement = @"
         and TargetDef.TAD_Group is null";
	}
}
