/*
 * Supplies a display label for each hierarchy choice, one read-only string per member of
 * MonitoringHierarchyType: none, brand, category and the twelve codelists, fifteen labels in all.
 */
using Ixritec.ApplicationLayer.Monitorings.Hierarchies;

namespace Ixritec.ApplicationLayer.Monitorings.Data
{
	public interface IMonitoringHierarchyTypeFormatter
	{
		string NoneLabel { get; }
		string BrandLabel { get; }
		string CategoryLabel { get; }
		string Codelist1Label { get; }
		string Codelist2Label { get; }
		string Codelist3Label { get; }
		string Codelist4Label { get; }
		string Codelist5Label { get; }
		string Codelist6Label { get; }
		string Codelist7Label { get; }
		string Codelist8Label { get; }
		string Codelist9Label { get; }
		string Codelist10Label { get; }
		string Codelist11Label { get; }
		string Codelist12Label { get; }
	}
}
