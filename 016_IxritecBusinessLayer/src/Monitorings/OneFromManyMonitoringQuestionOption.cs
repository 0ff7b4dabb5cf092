/*
 * A selectable option of a one-from-many question, with its display Value and internal id.
 * Equality depends only on the id.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public class OneFromManyMonitoringQuestionOption
    {
        internal OneFromManyMonitoringQuestionOption()
        {
        }

        public string Value { get; internal set; }

        public int MonitoringQuestionOptionInternalId { get; internal set; }

        /// <summary>
        /// Two options are equal when their ids match, even if their Value texts differ. A null or
        /// non-option argument gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = false;
            var val = obj as OneFromManyMonitoringQuestionOption;
            if (val != null)
            {
                result = val.MonitoringQuestionOptionInternalId == this.MonitoringQuestionOptionInternalId;
            }

            return result;
        }
    }
}
