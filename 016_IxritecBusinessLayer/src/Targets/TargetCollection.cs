/*
 * Loads either the targets of one user or the direct sub-targets of one target through the shared
 * collection base. Each constructor passes the key column, the joined source, a condition fragment
 * and its parameters. LoadItems turns TargetSorting values into column orderings before
 * delegating, and Load builds each Target from its key.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Targets
{
	public class TargetCollection : BusinessObjectCollection<int, Target>
	{
		public Target GetTargetAtIndex(int index)
		{
			return
				GetObjectAtIndex(index);
		}

		public Target GetTarget(int targetInternalId)
		{
			return
				GetObjectByInternalId(targetInternalId);
		}


		/// <summary>
		/// Sets the order from sortings, then loads with the builder's filters. With no usable
		/// sortings, the order is by subject ascending.
		/// </summary>
		public IEnumerable<int> LoadItems(TargetCollectionFilterBuilder filterBuilder, params TargetSorting[] sortings)
		{
			SetItemsOrder(GetSortingDescriptions(sortings));
			return base.LoadItems(filterBuilder);
		}

		public IEnumerable<int> LoadItems(params TargetSorting[] sortings)
		{
			SetItemsOrder(GetSortingDescriptions(sortings));
			return base.LoadItems();
		}

		protected override Target Load(int primaryKey)
		{
			// Each key becomes a new Target, which throws RecordNotFoundException if its row is
			// gone.
			return new Target(primaryKey);
		}


		/// <summary>
		/// Maps each known sorting to a column and direction, keeping their order and skipping
		/// unrecognised values. Group sorting uses the joined GroupCodelist alias.
		/// </summary>
		private IEnumerable<SortingDescription> GetSortingDescriptions(params TargetSorting[] sortings)
		{
			List<SortingDescription> sortingDescriptions = new List<SortingDescription>();

			foreach (var sorting in sortings)
			{
				if (sorting == TargetSorting.TargetGroupNameAscending)
				{
					sortingDescriptions.Add(new SortingDescription("GroupCodelist.CL_TPARAM", SortingDirection.Ascending));
				}
				else if (sorting == TargetSorting.TargetGroupNameDescending)
				{
					sortingDescriptions.Add(new SortingDescription("GroupCodelist.CL_TPARAM", SortingDirection.Descending));
				}
				else if (sorting == TargetSorting.TargetSubjectAscending)
				{
					sortingDescriptions.Add(new SortingDescription("TargetDef.TAD_Subject", SortingDirection.Ascending));
				}
				else if (sorting == TargetSorting.TargetSubjectDescending)
				{
					sortingDescriptions.Add(new SortingDescription("TargetDef.TAD_Subject", SortingDirection.Descending));
				}
			}
			// An empty or unrecognised list falls back to subject ascending, so loading always has
			// an order.
			if (sortingDescriptions.Count <= 0)
			{
				sortingDescriptions.Add(new SortingDescription("TargetDef.TAD_Subject", SortingDirection.Ascending));
			}

			return sortingDescriptions;
		}

		/// <summary>
		/// The current time is read once, when the collection is built, and bound as the date
		/// limit. The user's id is read immediately.
		/// </summary>
		internal TargetCollection(User user)
			: base("TargetAchievement.TAA_ID", DataSourceStatement, OnlyTargetsCurrentUserStatement,
				new DbIntParameter("groupClId", (int)CodelistItemId.TargetGroup),
				new DbDateParameter("currentDateTimeUser", CurrentDateTime.Instance.Get()),
				new DbIntParameter("usr_id", user.UserInternalId))
		{

		}

		/// <summary>
		/// Reading parentTarget.Territory forces the parent's lazy territory to be created.
		/// </summary>
		internal TargetCollection(Target parentTarget)
			: base("TargetAchievement.TAA_ID", DataSourceStatement, OnlyDirectSubTargetsTerritoryStatement,
				new DbIntParameter("groupClId", (int)CodelistItemId.TargetGroup),
				new DbDateParameter("currentDateTimeSubT", CurrentDateTime.Instance.Get()),
				new DbIntParameter("tadId", parentTarget.TargetDefinitionId),
				new DbIntParameter("terId", parentTarget.Territory.TerritoryInternalId))
		{

		}

		/// <summary>
		/// The left outer join keeps targets without a group. The codelist row is matched by
		/// codelist id plus the definition's group key.
		/// </summary>
		private const string DataSourceStatement = @"
         TargetAchievement          
            join TargetDef 
              on TargetDef.TAD_ID = TargetAchievement.TAD_ID
            left outer join Codelist as GroupCodelist
              on GroupCodelist.CL_ID = @groupClId
             and GroupCodelist.CL_KEY = TargetDef.TAD_Group";


        /// <summary>
        /// Keeps targets already started by today at both achievement and definition level, where a
        /// null start counts as started, within the user's primary territories. End dates are not
        /// checked.
        /// </summary>
        private const string OnlyTargetsCurrentUserStatement = @"
         and (   (date(TargetAchievement.TAA_FROM) <= date(@currentDateTimeUser))
              or (TargetAchievement.TAA_FROM is NULL)) 
         and (   (date(TargetDef.TAD_FROM) <= date(@currentDateTimeUser))
              or (TargetDef.TAD_FROM is NULL))
         and TargetAchievement.TER_ID in (select UserPrimaryTerritoriesView.TER_ID
                                          from UserPrimaryTerritoriesView
                                          where UserPrimaryTerritoriesView.USR_ID = @usr_id)";

		/// <summary>
		/// Applies the same start rule, limited to the parent's definition and to territories whose
		/// TER_SUPER_ID is the parent's territory, so only one level down.
		/// </summary>
		private const string OnlyDirectSubTargetsTerritoryStatement = @"         
         and (   (date(TargetAchievement.TAA_FROM) <= date(@currentDateTimeSubT))
              or (TargetAchievement.TAA_FROM is NULL)) 
         and (   (date(TargetDef.TAD_FROM) <= date(@currentDateTimeSubT))
              or (TargetDef.TAD_FROM is NULL))
         and TargetAchievement.TAD_ID = @tadId
         and TargetAchievement.TER_ID in (select Territory.TER_ID 
                                          from Territory 
                                         where TER_SUPER_ID = @terId)";
	}
}
