/*
 * Objects a task can be assigned to: a monitoring or a form.
 */
namespace Ixritec.ApplicationLayer.Tasks
{
    public enum AssignableObjectToTaskType
    {
        Monitoring,
        Form
    }
}
