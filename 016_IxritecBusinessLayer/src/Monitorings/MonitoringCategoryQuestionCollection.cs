/*
 * Lists the question rows of one monitoring definition, limited to rows whose MTDR_AnsType equals
 * the ShareOfShelf data type and ordered by MTDR_SeqNo ascending. The base collection receives the
 * key column, the table, the combined filter and its two parameters. Load then builds each entry
 * as a ShareOfShelfMonitoringCategoryQuestion, which matches the only answer type the filter lets
 * through.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class MonitoringCategoryQuestionCollection : BusinessObjectCollection<int, MonitoringCategoryQuestion>
    {
        private readonly MonitoringDefinition _monitoringDefinition;

        private const string OnlyMonitoringStatement = @"
         and MonitoringDefRow.MTD_ID = @monitoring_id";

        /// <summary>
        /// The enum value is cast to int, so the filter compares MTDR_AnsType with the enum's
        /// numeric value.
        /// </summary>
        private const string OnlyAllowedRowsStatement = @"
         and MonitoringDefRow.MTDR_AnsType in (@QShareOfShelf)";

        internal MonitoringCategoryQuestionCollection(MonitoringDefinition monitoringDefinition) : base("MTDR_ID", "MonitoringDefRow",
                OnlyMonitoringStatement + OnlyAllowedRowsStatement, new DbIntParameter("monitoring_id", monitoringDefinition.MonitoringDefinitionInternalId),
                new DbIntParameter("@QShareOfShelf", (int)MonitoringCategoryQuestionDataType.ShareOfShelf))
        {
            this._monitoringDefinition = monitoringDefinition;

            //define order of data rows
            SetItemsOrder(new SortingDescription("MTDR_SeqNo", SortingDirection.Ascending));
        }

        public MonitoringCategoryQuestion GetMonitoringCategoryQuestion(int monitoringCategoryQuestionInternalId)
        {
            return this.GetObjectByInternalId(monitoringCategoryQuestionInternalId);
        }

        /// <summary>
        /// Indexes follow the ordering set in the constructor, so index 0 is the row with the
        /// lowest sequence number.
        /// </summary>
        public MonitoringCategoryQuestion GetMonitoringCategoryQuestionAtIndex(int index)
        {
            return this.GetObjectAtIndex(index);
        }

        protected override MonitoringCategoryQuestion Load(int primaryKey)
        {
            return new ShareOfShelfMonitoringCategoryQuestion(this._monitoringDefinition, primaryKey);
        }
    }
}
