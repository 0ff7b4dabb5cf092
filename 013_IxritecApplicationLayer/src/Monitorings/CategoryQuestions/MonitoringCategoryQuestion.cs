/*
 * Abstract wrapper for a business-layer monitoring category question, exposing its id, text, note
 * and data type. Create maps a business-layer question to the matching subclass by its data type.
 */
namespace Ixritec.ApplicationLayer.Monitorings.CategoryQuestions
{
    public abstract class MonitoringCategoryQuestion
    {
        private readonly BusinessLayer.Monitorings.MonitoringCategoryQuestion _monitoringCategoryQuestion;

        internal MonitoringCategoryQuestion(BusinessLayer.Monitorings.MonitoringCategoryQuestion monitoringCategoryQuestion)
        {
            _monitoringCategoryQuestion = monitoringCategoryQuestion;
        }

        internal BusinessLayer.Monitorings.MonitoringCategoryQuestion BlMonitoringCategoryQuestion { get { return _monitoringCategoryQuestion; } }

        public string Id { get { return _monitoringCategoryQuestion.Id; } }

        public string Text { get { return _monitoringCategoryQuestion.Text; } }

        public string Note { get { return _monitoringCategoryQuestion.Note; } }

        /// <summary>
        /// The business-layer data type is converted to the application-layer enum by numeric
        /// value.
        /// </summary>
        public MonitoringCategoryQuestionDataType DataType { get { return (MonitoringCategoryQuestionDataType)_monitoringCategoryQuestion.DataType; } }

        internal static MonitoringCategoryQuestion Create(BusinessLayer.Monitorings.MonitoringCategoryQuestion monitoringCategoryQuestion)
        {
            MonitoringCategoryQuestion result = null;
            // Only ShareOfShelf has a subclass; any other data type makes Create return null, so
            // callers must handle a null result.
            switch (monitoringCategoryQuestion.DataType)
            {
                case BusinessLayer.Monitorings.MonitoringCategoryQuestionDataType.ShareOfShelf:
                    result = new ShareOfShelfMonitoringCategoryQuestion((BusinessLayer.Monitorings.ShareOfShelfMonitoringCategoryQuestion)monitoringCategoryQuestion);
                    break;
                default:
                    break;
            }

            return result;
        }
    }
}
