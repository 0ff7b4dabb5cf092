/*
 * Looks up a custom product sorting by extension id through the configuration repository reached
 * from the answer object given at construction. It wraps the stored text and SQL statement in a
 * new CustomMonitoringProductSorting on each call.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public class CustomMonitoringExtensions
    {
        private readonly IMonitoringAnswerInternal _monitoringAnswer;

        internal CustomMonitoringExtensions(IMonitoringAnswerInternal monitoringAnswer)
        {
            _monitoringAnswer = monitoringAnswer;
        }

        public CustomMonitoringProductSorting GetCustomMonitoringProductSorting(string extensionId)
        {
            CustomMonitoringProductSorting customMonitoringProductSorting = null;

            var currentProductSorting = _monitoringAnswer.GetMonitoringConfigurationRepository().GetCustomMonitoringProductSorting(extensionId);
            // The repository result is nullable, so an extension id with no stored entry makes the
            // method return null rather than an empty sorting.
            if (currentProductSorting != null)
            {
                customMonitoringProductSorting = new CustomMonitoringProductSorting(extensionId, currentProductSorting.Value.Text, currentProductSorting.Value.SqlStatement);
            }

            return customMonitoringProductSorting;
        }
    }
}
