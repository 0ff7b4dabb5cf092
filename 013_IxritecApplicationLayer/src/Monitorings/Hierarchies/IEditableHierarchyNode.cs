/*
 * Extends the read-only hierarchy node with answering and validation: setters take a nullable
 * decimal for linear space or a nullable int for facings and return a validation collection
 * presenter, CanAnswerQuestion reports whether a question can be answered, and validation status
 * can be asked for the whole node, its subnodes only or its products only.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.Monitorings.Questions;

namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
	public interface IEditableHierarchyNode : IReadOnlyHierarchyNode
	{
		Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(LinearSpaceMonitoringQuestion question, decimal? answer);
		Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(FacingsMonitoringQuestion question, int? answer);
		bool CanAnswerQuestion(MonitoringQuestion question);
		Task<MonitoringQuestionValidationCollectionPresenter> GetFailedQuestionValidationsAsync(MonitoringQuestion monitoringQuestion);
		Task<ValidationStatus> GetValidationStatusAsync();
		Task<ValidationStatus> GetValidationStatusSubnodesOnlyAsync();
		Task<ValidationStatus> GetValidationStatusProductsOnlyAsync();
	}
}
