using BlMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.MonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    /// <summary>
    /// Abstract representation of the  historical answer static column.
    /// </summary>
    public abstract class HistoricalAnswerStaticColumn : StaticColumn
    {
        /// <summary>
        /// Gets the index.
        /// </summary>
        public abstract int Index { get; }

        /// <summary>
        /// Constructor for paring BL historical answer to AL historical answer.
        /// </summary>
        /// <param name="monitoringQuestion">BL monitoring question</param>
        protected HistoricalAnswerStaticColumn(BlMonitoringQuestion monitoringQuestion) : base(monitoringQuestion) { }

        /// <summary>
        /// Sortability of historical answer static column.
        /// </summary>
        public override bool IsSortable => true;

        /// <summary>
        /// Unique identifier of historical answer static column.
        /// </summary>
        public override string UniqueIdentifier => $"{MonitoringQuestionInternalId}_{Index}";
    }
}
