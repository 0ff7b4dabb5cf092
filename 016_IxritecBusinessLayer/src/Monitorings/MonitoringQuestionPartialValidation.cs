using System;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Monitoring Question Partial Validation class
    /// </summary>
    public class MonitoringQuestionPartialValidation
    {
        #region Properties

        /// <summary>
        /// Validation type
        /// </summary>
        public MonitoringQuestionValidationColumn Column { get; internal set; }

        /// <summary>
        /// Column for comparison
        /// </summary>
        public MonitoringQuestionValidationColumn? ColumnToCompare { get; internal set; }

        /// <summary>
        /// Comparison type
        /// </summary>
        public MonitoringQuestionValidationComparator Comparator { get; internal set; }

        /// <summary>
        /// First value to limit
        /// </summary>
        public string Value1 { get; internal set; }

        /// <summary>
        /// Second value to limit
        /// </summary>
        public string Value2 { get; internal set; }

        /// <summary>
        /// Monitoring question internal ID of current validation
        /// </summary>
        internal int? QuestionInternalId { get; set; }

        /// <summary>
        /// Monitoring question internal ID of viewed question
        /// </summary>
        internal int? QuestionComparedToInternalId { get; set; }

        /// <summary>
        /// Genereal Info id
        /// </summary>
        internal string GenInfoId { get; set; }

        #endregion
    }
}
