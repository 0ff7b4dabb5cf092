/*
 * Distribution list scope: personal (0, the default) or global (1).
 */
namespace Ixritec.BusinessLayer.DistributionLists
{
    public enum DistributionListType
    {
        Personal,
        Global,
    }
}
