/*
 * Loads the items of one codelist, which are Codelist rows with a given CL_ID keyed by CL_Key, for
 * a monitoring answer. Each constructor passes BusinessObjectCollection a select of keys, a from
 * clause that left-joins the answer's temporary classification rows by guId, a where fragment and
 * its parameters. It then adds a default condition, built from the answer's flags by
 * MonitoringProductCodelistRepository, and sets the sort order. The base class hands each key to
 * Load, which builds the item from the stored answer and codelist id.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    using System.Collections.Generic;
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;
    using Repository;

    public class EditableMonitoringProductCodelistCollection : BusinessObjectCollection<int, EditableMonitoringProductCodelist>
    {
        /// <summary>
        /// The exists branch keeps items already recorded in this answer's temporary rows even when
        /// they fail the repository condition that replaces the placeholder. The text starts with
        /// "and" so it can be appended to the where fragment.
        /// </summary>
        const string OnlyCodelistsInMonitoring = @"
         and (exists (select 1 
                     from TemporaryMonitoringAnswerProductClassificationRows
                     where TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId
                           and TemporaryMonitoringAnswerProductClassificationRows.CodelistID = Codelist.CL_ID
                           and TemporaryMonitoringAnswerProductClassificationRows.CodelistKey = Codelist.CL_Key)
               or %Codelist_CONDITION%)";

        /// <summary>
        /// Placeholder that both constructors replace with the repository-built condition before
        /// the default condition is added.
        /// </summary>
        const string CodelistConditionMacro = "%Codelist_CONDITION%";

        /// <summary>
        /// Distinct collapses repeated keys, which appear when several temporary rows match one
        /// Codelist item through the left join.
        /// </summary>
        const string PrimaryKeysSelect = "distinct Codelist.CL_Key as codelistItemInternalId";
        readonly EditableMonitoringAnswer _answer;
        /// <summary>
        /// Passed to every item that Load creates, so all items belong to the codelist this
        /// collection was built for.
        /// </summary>
        int _codelistInternalId;

        internal EditableMonitoringProductCodelistCollection(EditableMonitoringAnswer monitoringAnswer, int codelistInternalId)
            : base(
                PrimaryKeysSelect, 
                @"
          Codelist
            left outer join TemporaryMonitoringAnswerProductClassificationRows
              on Codelist.CL_ID = TemporaryMonitoringAnswerProductClassificationRows.CodelistID
              and Codelist.CL_Key = TemporaryMonitoringAnswerProductClassificationRows.CodelistKey
             and TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId",
                " and Codelist.CL_ID = @codelistInternalId ", 
                new DbGuidParameter("guId", monitoringAnswer.TemporaryAnswerInternalId),
                new DbIntParameter("codelistInternalId", codelistInternalId))
        {
            _answer = monitoringAnswer;
            _codelistInternalId = codelistInternalId;

            var repository = new MonitoringProductCodelistRepository();
            List<DbParameter> parameterList;
            // parameterList receives the parameters that the returned condition refers to, and
            // they are handed on with it so the spliced SQL can bind them.
            string potentialMonitoringProductsCondition = repository.GetCodelistsWithPotentialMonitoringProductsConditionStatementWithParameters(_answer.Flags, out parameterList, "Codelist");

            string conditionStatement = OnlyCodelistsInMonitoring.Replace(CodelistConditionMacro, potentialMonitoringProductsCondition);
            AddDefaultCondition(conditionStatement, parameterList.ToArray());

            // Items without CL_SeqNo sort as 32768. For example, items with 5, null and 40000 come
            // out as 5, null, 40000. Ties are ordered by CL_TParam.
            SetItemsOrder(
                new SortingDescription("coalesce(Codelist.CL_SeqNo,32768)", SortingDirection.Ascending),
                new SortingDescription("Codelist.CL_TParam", SortingDirection.Ascending));
        }

        /// <summary>
        /// Same setup as the first constructor, but the extra CL_Key test narrows the collection to
        /// at most one item of the codelist.
        /// </summary>
        internal EditableMonitoringProductCodelistCollection(EditableMonitoringAnswer monitoringAnswer, int codelistInternalId, int codelistItemInternalId)
            : base(
                PrimaryKeysSelect,
                @"
          Codelist
            left outer join TemporaryMonitoringAnswerProductClassificationRows
              on Codelist.CL_ID = TemporaryMonitoringAnswerProductClassificationRows.CodelistID
              and Codelist.CL_Key = TemporaryMonitoringAnswerProductClassificationRows.CodelistKey
             and TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId",
                " and Codelist.CL_ID = @codelistInternalId and Codelist.CL_Key = @codelistItemInternalId",
                new DbGuidParameter("guId", monitoringAnswer.TemporaryAnswerInternalId),
                new DbIntParameter("codelistInternalId", codelistInternalId),
                new DbIntParameter("codelistItemInternalId", codelistItemInternalId),
                new DbDateTimeParameter("currentDateTimeBrand", CurrentDateTime.Instance.Get())
                )

        {
            _answer = monitoringAnswer;
            _codelistInternalId = codelistInternalId;

            var repository = new MonitoringProductCodelistRepository();
            List<DbParameter> parameterList;
            string potentialMonitoringProductsCondition = repository.GetCodelistsWithPotentialMonitoringProductsConditionStatementWithParameters(_answer.Flags, out parameterList, "Codelist");

            string conditionStatement = OnlyCodelistsInMonitoring.Replace(CodelistConditionMacro, potentialMonitoringProductsCondition);
            AddDefaultCondition(conditionStatement, parameterList.ToArray());

            SetItemsOrder(
                new SortingDescription("coalesce(Codelist.CL_SeqNo,32768)", SortingDirection.Ascending),
                new SortingDescription("Codelist.CL_TParam", SortingDirection.Ascending));
        }

        /// <summary>
        /// Public overload that passes a filter builder through to the base query.
        /// </summary>
        public IEnumerable<int> LoadItems(MonitoringProductCodelistCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        public override IEnumerable<int> LoadItems()
        {
            return base.LoadItems();
        }

        /// <summary>
        /// Looks an item up by its CL_Key value, the key produced by PrimaryKeysSelect.
        /// </summary>
        public EditableMonitoringProductCodelist GetMonitoringProductCodelist(int internalId)
        {
            return GetObjectByInternalId(internalId);
        }

        /// <summary>
        /// Returns the item at a position in the order set by SetItemsOrder.
        /// </summary>
        public EditableMonitoringProductCodelist GetMonitoringProductCodelistAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Called by the base collection for each key it loads. The item gets the codelist id from
        /// the constructor and the shared answer.
        /// </summary>
        protected override EditableMonitoringProductCodelist Load(int codelistItemInternalId)
        {
            return new EditableMonitoringProductCodelist(_codelistInternalId, codelistItemInternalId, _answer);
        }
    }
}
