/*
 * Adds Save and RevertChanges for editable fields; both carry the attribute requiring invocation
 * through the scheduler.
 */
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public abstract class EditableFieldBase : FieldBase
    {
        [SchedulerInvocationRequired]
        internal abstract bool Save();

        [SchedulerInvocationRequired]
        internal abstract bool RevertChanges();
    }
}
