/*
 * Read-only view of a monitoring hierarchy node: id, name, product and subnode counts, node type,
 * and per question a nullable answer plus a non-nullable sum, decimal for linear space and int for
 * facings.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Monitorings.Questions;

namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
	public interface IReadOnlyHierarchyNode
	{
		int InternalId { get; }
		string Name { get; }
		int ProductCount { get; }
		int SubNodeCount { get; }
		MonitoringHierarchyNodeType NodeType { get; }

		Task<decimal?> GetAnswerAsync(LinearSpaceMonitoringQuestion question);
		Task<int?> GetAnswerAsync(FacingsMonitoringQuestion question);
		Task<decimal> GetSumOfLinearSpaceAsync(LinearSpaceMonitoringQuestion question);
		Task<int> GetSumOfFacingsAsync(FacingsMonitoringQuestion question);
	}

	/// <summary>
	/// Node types match MonitoringHierarchyType in order and number, Category 0 to Codelist12 13,
	/// but have no None member.
	/// </summary>
	public enum MonitoringHierarchyNodeType
	{
		Category,
		Brand,
		Codelist1,
		Codelist2,
		Codelist3,
		Codelist4,
		Codelist5,
		Codelist6,
		Codelist7,
		Codelist8,
		Codelist9,
		Codelist10,
		Codelist11,
		Codelist12,
	}
}
