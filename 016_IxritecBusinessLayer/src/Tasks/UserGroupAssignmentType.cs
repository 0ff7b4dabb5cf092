/*
 * Two assignment modes, Everyone (0) and Anyone (1).
 */
namespace Ixritec.BusinessLayer.Tasks
{
    public enum UserGroupAssignmentType
    {
        Everyone,
        Anyone
    }
}
