/*
 * Task id with an optional customer id; a null CustomerInternalId is kept as given by the
 * constructor.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys
{
    public struct TaskPrimaryKey
    {
        internal TaskPrimaryKey(int taskInternalId, int? customerInternalId) : this()
        {
            TaskInternalId = taskInternalId;
            CustomerInternalId = customerInternalId;
        }

        public int TaskInternalId { get; set; }

        public int? CustomerInternalId { get; set; }
    }
}
