namespace Ixritec.BusinessLayer.Tasks
{
    /// <summary>
    /// Task sort orders valued 0 to 18. Priority, deadline, subject and valid-from list Descending
    /// first, while mandatory and status list Ascending first, so an even or odd value does not
    /// tell the sort direction.
    /// </summary>
    public enum TaskSorting
    {
        TaskPriorityDescending,
        TaskPriorityAscending,
        TaskDeadlineDescending,
        TaskDeadlineAscending,
        TaskSubjectDescending,
        TaskSubjectAscending,
        TaskValidFromDescending,
        TaskValidFromAscending,
        TaskMandatoryAscending,
        TaskMandatoryDescending,
        TaskStatusAscending,
        TaskStatusDescending,
        ActivityEndScheduleAscending,
        TaskScheduleEndAscending,
        CreationDateDescending,
        TaskNumberDescending,
        TaskLineItemIdDescending,
        TaskId,
        UserGroup
    }
}
