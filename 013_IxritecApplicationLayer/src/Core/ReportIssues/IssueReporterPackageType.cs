/*
 * Size of an issue-report package: Normal, the default, Extended or Full.
 */
namespace Ixritec.ApplicationLayer.Core.ReportIssues
{
    public enum IssueReporterPackageType
    {
        Normal,
        Extended,
        Full
    }
}
