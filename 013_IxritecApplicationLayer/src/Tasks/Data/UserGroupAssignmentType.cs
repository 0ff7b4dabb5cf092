/*
 * User group assignment modes, mirroring the assigned task type members Everyone and Anyone.
 */
namespace Ixritec.ApplicationLayer.Tasks.Data
{
    public enum UserGroupAssignmentType
    {
        Everyone,
        Anyone
    }
}
