/*
 * Pairs a Task with a sender object; both stay settable from inside the assembly after
 * construction.
 */
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Core.AyncSupport
{
    internal class TaskDefinition
    {
        public TaskDefinition(object sender, Task task)
        {
            Sender = sender;
            Task = task;
        }

        public object Sender { get; internal set; }
        public Task Task { get; internal set; }
    }
}
