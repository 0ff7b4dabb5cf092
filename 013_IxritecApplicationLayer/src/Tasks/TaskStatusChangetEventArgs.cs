/*
 * Event data that carries a reported task status; the status is fixed at construction.
 */
namespace Ixritec.ApplicationLayer.Tasks
{
    public class TaskStatusChangetEventArgs 
    {
        private readonly TaskStatus _status;

        public TaskStatusChangetEventArgs(TaskStatus status)
        {
            _status = status;
        }

        public TaskStatus Status
        {
            get { return _status; }
        }
    }
}
