/*
 * Loads the general information questions that apply to one record. Each question is built on
 * demand through GenInfoFactory with the collection's RefId, RefId2, callback and read-only flag.
 * The SQL conditions limit the questions to the reference table, the sales team and the answer
 * types the factory supports. The order is group, then description, unless LoadItems is given
 * sortings, and each LoadItems call replaces the order.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    /// <summary>
    /// The general information questions of one record (RefId, RefId2), keyed by GenInfoT.GIT_ID:
    /// every question of the reference table that is assigned to the sales team and has a type
    /// GenInfoFactory can build.
    /// </summary>
    public class GenInfoCollection : BusinessObjectCollection<int, GenInfo>
    {
        /// <summary>
        /// These prefixes must match the type codes handled by GenInfoFactory.CreateGenInfo.
        /// </summary>
        internal const string SupportedTypesCondition = @" AND (GenInfoT.GIT_ANS like 'TXT%' OR GenInfoT.GIT_ANS like 'NUM%' OR GenInfoT.GIT_ANS like 'CBX%' OR GenInfoT.GIT_ANS like 'RDB%' OR GenInfoT.GIT_ANS like 'CMB%' OR GenInfoT.GIT_ANS like 'DAT%' OR GenInfoT.GIT_ANS like 'CUS%' OR GenInfoT.GIT_ANS like 'CON%' OR GenInfoT.GIT_ANS like 'PRD%' OR GenInfoT.GIT_ANS like 'LOG%')";

        /// <summary>
        /// Both conditions start with AND, so they can be joined one after another, as here and in
        /// CompositeGenInfoCollection.
        /// </summary>
        internal const string OnlyReferenceAndSalesTeamCondition = @" AND GenInfoT.GIT_RefTab = @refTab AND GenInfoT.GIT_ID in (select GIT_ID from GenInfoTST where ST_ID = @stId)";

        /// <summary>
        /// One factory is shared by every item the collection loads.
        /// </summary>
        private readonly GenInfoFactory _genInfoFactory;
        /// <summary>
        /// May be null, as it is from the second constructor; saving an answer then runs no extra
        /// action.
        /// </summary>
        private readonly Action _actionAfterExecute;
        private readonly bool _allReadOnly;

        /// <summary>
        /// actionAfterExecute runs after every saved answer change. With allReadOnly the answers
        /// are read from GenInfo and cannot be changed.
        /// </summary>
        internal GenInfoCollection(GenInfoReference reference, string refId, string refId2, int salesTeamId, Action actionAfterExecute, bool allReadOnly = false)
            : base("GenInfoT.GIT_ID", "GenInfoT", SupportedTypesCondition + OnlyReferenceAndSalesTeamCondition,
                new DbIntParameter("refTab", (int)reference),
                new DbIntParameter("stId", salesTeamId),
                new DbStringParameter("ref", refId),
                new DbStringParameter("ref2", refId2),
                new DbBoolParamter("allReadOnly", allReadOnly))
        {
            Reference = reference;
            RefId = refId;
            RefId2 = refId2;
            _actionAfterExecute = actionAfterExecute;
            _allReadOnly = allReadOnly;
            _genInfoFactory = new GenInfoFactory();
            // Sets the default order at once, so items loaded before any sorting is chosen still
            // come by group and description.
            SetItemsOrder(GetSortingDescriptions());
        }

        /// <summary>
        /// A record whose module is not enabled shows its answers read-only.
        /// </summary>
        internal GenInfoCollection(GenInfoReference reference, string refId, string refId2, int salesTeamId, bool allReadOnly, bool isModuleEnabled = true)
            : this(reference, refId, refId2, salesTeamId, null, allReadOnly || !isModuleEnabled)
        {
        }

        /// <summary>
        /// Kept as the enum value, while the query holds only its integer value.
        /// </summary>
        internal GenInfoReference Reference { get; private set; }

        internal string RefId { get; private set; }

        internal string RefId2 { get; private set; }

        public GenInfo GetGenInfoAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Without sortings the questions come by group and then description.
        /// </summary>
        public IEnumerable<int> LoadItems(GenInfoCollectionFilterBuilder filterBuilder, params GenInfoSorting[] sortings)
        {
            // The order is reset on each call, so a call with no sortings goes back to group and
            // description even after an earlier call sorted differently.
            SetItemsOrder(GetSortingDescriptions(sortings));
            return base.LoadItems(filterBuilder);
        }

        protected override GenInfo Load(int primaryKey)
        {
            // Each item is built with the same callback and read-only flag, and the factory builds
            // the item for the question's type code.
            return _genInfoFactory.CreateGenInfo(primaryKey, RefId, RefId2, _actionAfterExecute, _allReadOnly);
        }

        /// <summary>
        /// Sortings apply in the order given; e.g. (GenInfoGroupDescending, Position) sorts by
        /// group descending, then by position ascending.
        /// </summary>
        internal static IEnumerable<SortingDescription> GetSortingDescriptions(params GenInfoSorting[] sortings)
        {
            var sortingDescriptions = new List<SortingDescription>();

            // An empty array adds nothing here and falls through to the default below.
            foreach (var sorting in sortings)
            {
                switch (sorting)
                {
                    case GenInfoSorting.GenInfoGroupDescending:
                        sortingDescriptions.Add(new SortingDescription("GenInfoT.GIT_Group", SortingDirection.Descending));
                        break;
                    case GenInfoSorting.GenInfoGroupAscending:
                    // Group and GenInfoGroupAscending give the same ascending group sort.
                    case GenInfoSorting.Group:
                        sortingDescriptions.Add(new SortingDescription("GenInfoT.GIT_Group", SortingDirection.Ascending));
                        break;
                    case GenInfoSorting.GenInfoDescriptionDescending:
                        sortingDescriptions.Add(new SortingDescription("GenInfoT.GIT_Desc", SortingDirection.Descending));
                        break;
                    case GenInfoSorting.GenInfoDescriptionAscending:
                        sortingDescriptions.Add(new SortingDescription("GenInfoT.GIT_Desc", SortingDirection.Ascending));
                        break;
                    // Position, OrderPosition and ModuleType sort only in ascending order.
                    case GenInfoSorting.Position:
                        sortingDescriptions.Add(new SortingDescription("GenInfoT.GIT_Position", SortingDirection.Ascending));
                        break;
                    case GenInfoSorting.OrderPosition:
                        sortingDescriptions.Add(new SortingDescription("GenInfoT.GIT_OrderPosition", SortingDirection.Ascending));
                        break;
                    case GenInfoSorting.ModuleType:
                        sortingDescriptions.Add(new SortingDescription("GenInfoT.GIT_ModuleType", SortingDirection.Ascending));
                        break;
                }
            }

            // Reached when no sortings are given or when no case handles any of them. Duplicate
            // sortings are added again, not merged.
            if (sortingDescriptions.Count == 0)
            {
                sortingDescriptions.Add(new SortingDescription("GenInfoT.GIT_Group", SortingDirection.Ascending));
                sortingDescriptions.Add(new SortingDescription("GenInfoT.GIT_Desc", SortingDirection.Ascending));
            }

            return sortingDescriptions;
        }
    }
}
