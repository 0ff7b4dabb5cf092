namespace Ixritec.ApplicationLayer.Tasks
{
    public enum TaskStatus
    {
        /// <summary>
        /// Values are spaced by ten (0, 10, 20, 40), so numeric order follows progress.
        /// </summary>
        NotStarted = 0,
        InProgress = 10,
        Completed = 20,
        Rejected = 40,
        /// <summary>
        /// Reported for an assigned task while nobody has changed its status yet.
        /// </summary>
        Waiting = 30
    }
}
