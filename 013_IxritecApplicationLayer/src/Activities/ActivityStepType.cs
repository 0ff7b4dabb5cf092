/*
 * Kinds of activity step: one that runs a command, or one related to a form, monitoring, order
 * template, task, audit, recommendation, booking sheet or sales folder item.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum ActivityStepType
    {
        WithCommand,
        RelatedToForm,
        RelatedToMonitoring,
        RelatedToOrderTemplate,
        RelatedToTask,
        RelatedToPosAudit,
        SuggestionRelatedToTask,
        RelatedToRecommendation,
        RelatedToBookingSheet,
        RelatedToSalesFolderFile,
        RelatedToSalesFolderWebLink,
    }
}
