/*
 * Turns a KPI definition, plus the filters and additional configs chosen for one request, into the
 * clauses of a SQL query collected in a KpiSqlWrapper. BuildSql first lets the subclass add the
 * base query parts. It then indexes the definition's additional-config and filter entries by Id,
 * and looks up each chosen config or filter leaf there to append its SELECT, JOIN, WHERE, GROUP BY
 * and HAVING fragments. Filter groups are walked recursively, so WHERE fragments are placed in
 * WherePartGroups that mirror the filter tree's logic. Fragments are text templates whose
 * {{inner}}, {{operator}}, {{id2}} and {{value}} markers are filled during this walk, while
 * subclasses choose which SQL data is used and how a value becomes a parameter name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixritec.ApplicationLayer.Gamification.Filters;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    /// <summary>
    /// Subclasses decide which KpiCustomSqlData a definition contributes and what name stands in
    /// for a filter value; the virtual hooks let them narrow what gets added to the query.
    /// </summary>
    internal abstract class KpiSqlBuilder
    {
        internal const string ParameterThresholdsJson = "@thresholdsJson";
        internal const string ParameterThresholdsType = "@thresholdsType";
        /// <summary>
        /// Markers inside SQL fragments: {{inner}} takes a separately built subquery, and the other
        /// three take data from the filter or config being applied.
        /// </summary>
        private const string PlaceholderOperator = "{{operator}}";
        private const string PlaceholderValue = "{{value}}";
        private const string PlaceHolderId2 = "{{id2}}";
        private const string PlaceholderInner = "{{inner}}";

        protected KpiDefinition KpiDefinition { get; }

        protected KpiData KpiData { get; }

        internal KpiSqlBuilder(KpiData kpiData, KpiDefinition kpiDefinition)
        {
            KpiData = kpiData;
            KpiDefinition = kpiDefinition;
        }

        /// <summary>
        /// Order matters: base parts go in first, then additional configs, then the filter tree, so
        /// any parameter names a subclass numbers are handed out in that order. A null filter adds
        /// no filter conditions at all.
        /// </summary>
        internal KpiSqlWrapper BuildSql()
        {
            KpiSqlWrapper sqlWrapper = new KpiSqlWrapper();

            AddBaseQueryParts(KpiDefinition, sqlWrapper);

            Dictionary<string, List<KpiCustomSqlData>> additionalConfigSqlDataMappedById =
                MapItems(KpiDefinition.AdditionalConfigDefinitions);
            // Config fragments are added with a null parent group, the same as the static base
            // parts use, so they are not nested in any filter group.
            ProcessAdditionalConfigs(KpiData.AdditionalConfigs, additionalConfigSqlDataMappedById, sqlWrapper);

            Dictionary<string, List<KpiCustomSqlData>> filterSqlDataMappedById = MapItems(KpiDefinition.Filters);
            if (KpiData.Filter != null)
            {
                ProcessFilter(KpiData.Filter, filterSqlDataMappedById, sqlWrapper, null);
            }

            return sqlWrapper;
        }

        internal abstract void AddBaseQueryParts(KpiDefinition kpiDefinition, KpiSqlWrapper kpiSqlWrapper);

        internal abstract List<KpiCustomSqlData> GetAdditionalConfigSqlData(
            AdditionalConfigDefinition configDefinition);

        internal abstract List<KpiCustomSqlData> GetFilterSqlData(KpiFilterDefinition filterDefinition);

        /// <summary>
        /// Must return the SQL name that replaces {{value}}. It is evaluated once for every clause
        /// a fragment renders, even a clause with no {{value}} marker, so the same filter can
        /// arrive several times.
        /// </summary>
        internal abstract string ReplaceValuePlaceholder(IKpiFilter filter, SqlParameterType valueType);

        /// <summary>
        /// The default drops null entries. A definition with no SQL data for a builder yields a
        /// list holding null, and the instance AddQueryPart has no null check of its own.
        /// </summary>
        internal virtual bool ShouldAddToConditions(KpiCustomSqlData kpiCustomSqlData)
        {
            return kpiCustomSqlData != null;
        }

        /// <summary>
        /// With the default true, any group that holds at least one part is kept. Returning false
        /// makes groups whose logic is not "and" drop out unless the group's size matches its child
        /// count.
        /// </summary>
        internal virtual bool ShouldAddFilterGroupIfContainsIrrelevantFilter()
        {
            return true;
        }

        /// <summary>
        /// Called at the end of every instance PrepareQueryPart, on every clause, after the filter
        /// markers have been filled.
        /// </summary>
        internal virtual void ReplaceContextualValue(StringBuilder part, KpiCustomSqlData kpiCustomSqlData)
        {
            // Not supported in base implementation
        }

        /// <summary>
        /// Configs whose Id has no definition are skipped without error; a null or empty list adds
        /// nothing.
        /// </summary>
        private void ProcessAdditionalConfigs(List<AdditionalConfig> additionalConfigs,
            Dictionary<string, List<KpiCustomSqlData>> definitions,
            KpiSqlWrapper sqlWrapper)
        {
            if (additionalConfigs != null && additionalConfigs.Any())
            {
                foreach (AdditionalConfig additionalConfig in additionalConfigs)
                {
                    if (definitions.ContainsKey(additionalConfig.Id))
                    {
                        foreach (KpiCustomSqlData sqlData in definitions[additionalConfig.Id])
                        {
                            if (ShouldAddToConditions(sqlData))
                            {
                                AddQueryPart(sqlData, sqlWrapper, additionalConfig, sqlData, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups are filled depth-first: every child is processed into the new group before the
        /// group itself is handed to the wrapper.
        /// </summary>
        private void ProcessFilter(KpiFilter filter, Dictionary<string, List<KpiCustomSqlData>> filterDefinitions,
            KpiSqlWrapper sqlWrapper, WherePartGroup parentGroup)
        {
            if (filter.IsGroup)
            {
                WherePartGroup group = new WherePartGroup(filter.Logic);

                foreach (KpiFilter childFilter in filter.Filters)
                {
                    ProcessFilter(childFilter, filterDefinitions, sqlWrapper, group);
                }

                bool shouldAddFilterGroup;
                // Example: an "or" group with three children, where one has no definition and the
                // other two each add one WHERE part, ends with GetSize() of 2. By default it is
                // kept; with the hook returning false, 2 != 3 and the group is dropped.
                if (ShouldAddFilterGroupIfContainsIrrelevantFilter() || "and".Equals(filter.Logic))
                {
                    // if at least 1 part is present in :and: group, the condition makes sense, and then the group is added
                    shouldAddFilterGroup = group.GetSize() > 0;
                }
                else
                {
                    // if any child filter is invalid/not found, then the group returns false always
                    shouldAddFilterGroup = filter.Filters.Count == group.GetSize();
                }

                if (shouldAddFilterGroup)
                {
                    // The group goes to the wrapper together with the group that contains it,
                    // which is null at the root of the filter tree.
                    sqlWrapper.AddWherePart(group, parentGroup);
                }
            }
            else if (filter.IsValidLeaf && filterDefinitions.ContainsKey(filter.Id))
            {
                // Only valid leaves with a matching definition get here. Any other leaf adds
                // nothing to its group, and that is what lowers the group's size below its child
                // count.
                foreach (KpiCustomSqlData sqlData in filterDefinitions[filter.Id])
                {
                    if (ShouldAddToConditions(sqlData))
                    {
                        AddQueryPart(sqlData, sqlWrapper, filter, sqlData, parentGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Additional configs only have {{value}} replaced, so their {{operator}} and {{id2}}
        /// markers stay as written. For filters, {{id2}} is left in place when Id2 is null.
        /// {{value}} becomes empty for operators that take no value, so no parameter is requested
        /// for them.
        /// </summary>
        private void ModifyFilterQueryPart(StringBuilder part, IKpiFilter filter,
            KpiCustomSqlData kpiCustomSqlData)
        {
            if(filter is AdditionalConfig) {
                part.Replace(PlaceholderValue, ReplaceValuePlaceholder(filter, kpiCustomSqlData.ValueType));
                return;
            }
            part.Replace(PlaceholderOperator, KpiOperatorConverter.KpiOperatorToSqlOperator(filter.Operator));
            if (filter.Id2 != null)
            {
                part.Replace(PlaceHolderId2, filter.Id2);
            }

            if (filter.IsOperatorWithValue)
            {
                part.Replace(PlaceholderValue, ReplaceValuePlaceholder(filter, kpiCustomSqlData.ValueType));
            }
            else
            {
                part.Replace(PlaceholderValue, "");
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated Id, so definition Ids must be unique; null or empty
        /// input gives an empty map.
        /// </summary>
        private Dictionary<string, List<KpiCustomSqlData>> MapItems(
            List<KpiFilterDefinition> definitions)
        {
            Dictionary<string, List<KpiCustomSqlData>> mappedItems = new Dictionary<string, List<KpiCustomSqlData>>();
            if (definitions != null && definitions.Any())
            {
                foreach (KpiFilterDefinition filterDefinition in definitions)
                {
                    mappedItems.Add(filterDefinition.Id, GetFilterSqlData(filterDefinition));
                }
            }

            return mappedItems;
        }

        /// <summary>
        /// Same as the filter overload, but asks the subclass for additional-config SQL data.
        /// </summary>
        private Dictionary<string, List<KpiCustomSqlData>> MapItems(
            List<AdditionalConfigDefinition> definitions)
        {
            Dictionary<string, List<KpiCustomSqlData>> mappedItems = new Dictionary<string, List<KpiCustomSqlData>>();
            if (definitions != null && definitions.Any())
            {
                foreach (AdditionalConfigDefinition filterDefinition in definitions)
                {
                    mappedItems.Add(filterDefinition.Id, GetAdditionalConfigSqlData(filterDefinition));
                }
            }

            return mappedItems;
        }

        /// <summary>
        /// Adds fragments that need no filter data and only get {{inner}} substitution; a null part
        /// or wrapper is ignored. An InnerQuery is rendered into its own wrapper, and its built
        /// text replaces {{inner}} in every clause of this part. WHERE parts go in with no parent
        /// group.
        /// </summary>
        internal static void AddQueryPart(KpiCustomSqlData queryPart, KpiSqlWrapper sqlWrapper)
        {
            if (queryPart != null && sqlWrapper != null)
            {
                string innerSelect = null;
                if (queryPart.InnerQuery != null)
                {
                    KpiSqlWrapper internalWrapper = new KpiSqlWrapper();
                    AddQueryPart(queryPart.InnerQuery, internalWrapper);
                    innerSelect = internalWrapper.Build();
                }

                if (queryPart.Select != null)
                {
                    sqlWrapper.SetSelect(PrepareQueryPart(queryPart.Select, innerSelect));
                }

                if (queryPart.Join != null)
                {
                    sqlWrapper.AddJoinPart(PrepareQueryPart(queryPart.Join, innerSelect));
                }

                if (queryPart.Where != null)
                {
                    string preparedQueryPart = PrepareQueryPart(queryPart.Where, innerSelect);
                    sqlWrapper.AddWherePart(new ChildWherePart(preparedQueryPart), null);
                }

                if (queryPart.GroupBy != null)
                {
                    sqlWrapper.AddGroupByPart(PrepareQueryPart(queryPart.GroupBy, innerSelect));
                }

                if (queryPart.Having != null)
                {
                    sqlWrapper.AddHavingPart(PrepareQueryPart(queryPart.Having, innerSelect));
                }

                // Linked parts are added after this part's own clauses, into the same wrapper, and
                // each one works out its {{inner}} from its own InnerQuery.
                if (queryPart.BaseQueryPart != null)
                {
                    AddQueryPart(queryPart.BaseQueryPart, sqlWrapper);
                }

                if (queryPart.QueryFE != null)
                {
                    AddQueryPart(queryPart.QueryFE, sqlWrapper);
                }
            }
        }

        /// <summary>
        /// No null check here: callers pass only parts that passed ShouldAddToConditions.
        /// rootQueryPart stays the top-level entry through the recursion, so nested and inner parts
        /// use its ValueType and contextual data. WHERE parts go into parentGroup.
        /// </summary>
        protected void AddQueryPart(KpiCustomSqlData queryPart, KpiSqlWrapper sqlWrapper, IKpiFilter kpiFilter,
            KpiCustomSqlData rootQueryPart, WherePartGroup parentGroup)
        {
            string innerSelect = null;
            if (queryPart.InnerQuery != null)
            {
                KpiSqlWrapper internalWrapper = new KpiSqlWrapper();
                // The inner query gets its own wrapper and a null group, so its WHERE parts end up
                // inside the subquery text rather than in the outer filter group.
                AddQueryPart(queryPart.InnerQuery, internalWrapper, kpiFilter, rootQueryPart, null);
                innerSelect = internalWrapper.Build();
            }

            if (queryPart.Select != null)
            {
                sqlWrapper.SetSelect(PrepareQueryPart(queryPart.Select, innerSelect, kpiFilter, rootQueryPart));
            }

            if (queryPart.Join != null)
            {
                sqlWrapper.AddJoinPart(PrepareQueryPart(queryPart.Join, innerSelect, kpiFilter, rootQueryPart));
            }

            if (queryPart.Where != null)
            {
                string preparedQueryPart = PrepareQueryPart(queryPart.Where, innerSelect, kpiFilter, rootQueryPart);
                sqlWrapper.AddWherePart(new ChildWherePart(preparedQueryPart), parentGroup);
            }

            if (queryPart.GroupBy != null)
            {
                sqlWrapper.AddGroupByPart(PrepareQueryPart(queryPart.GroupBy, innerSelect, kpiFilter, rootQueryPart));
            }

            if (queryPart.Having != null)
            {
                sqlWrapper.AddHavingPart(PrepareQueryPart(queryPart.Having, innerSelect, kpiFilter, rootQueryPart));
            }

            if (queryPart.BaseQueryPart != null)
            {
                AddQueryPart(queryPart.BaseQueryPart, sqlWrapper, kpiFilter, rootQueryPart, parentGroup);
            }

            if (queryPart.QueryFE != null)
            {
                AddQueryPart(queryPart.QueryFE, sqlWrapper, kpiFilter, rootQueryPart, parentGroup);
            }
        }

        /// <summary>
        /// {{inner}} is replaced before the filter markers. ReplaceContextualValue runs on every
        /// clause, even when there is neither a subquery nor a filter.
        /// </summary>
        private string PrepareQueryPart(string queryPart, string subSelect, IKpiFilter kpiFilter,
            KpiCustomSqlData rootQueryPart)
        {
            StringBuilder builder = new StringBuilder(queryPart);
            if (subSelect != null || kpiFilter != null)
            {
                if (subSelect != null)
                {
                    builder.Replace(PlaceholderInner, subSelect);
                }

                if (kpiFilter != null)
                {
                    ModifyFilterQueryPart(builder, kpiFilter, rootQueryPart);
                }
            }

            ReplaceContextualValue(builder, rootQueryPart);
            return builder.ToString();
        }

        /// <summary>
        /// Without a subquery the text is returned untouched, so any other markers in base
        /// fragments stay as written.
        /// </summary>
        private static string PrepareQueryPart(string queryPart, string subSelect)
        {
            string result;
            if (subSelect == null)
            {
                result = queryPart;
            }
            else
            {
                StringBuilder builder = new StringBuilder(queryPart);
                builder.Replace(PlaceholderInner, subSelect);
                result = builder.ToString();
            }

            return result;
        }
    }
}
