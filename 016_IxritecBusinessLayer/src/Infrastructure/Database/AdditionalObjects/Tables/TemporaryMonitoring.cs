/*
 * Supplies the seven temporary monitoring tables to the ModuleWithTemporary base: answers with
 * their rows and their category and brand rows, plus available products, targets and actions.
 * Every read builds a new array.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class TemporaryMonitoring : ModuleWithTemporary
    {
        internal override string[] TableNames => new string[]
                { "TemporaryMonitoringAnswer",
                "TemporaryMonitoringAnswerRows",
                "TemporaryMonitoringAvailableProducts",
                "TemporaryMonitoringAnswerProductCategoryRows",
                "TemporaryMonitoringAnswerProductBrandRows",
                "TemporaryMonitoringTargets",
                "TemporaryMonitoringActions"};
    }
}
