/*
 * Objective statuses spaced in tens from 0 to 50; NotStarted, InProgress and Completed have the
 * same values as in TaskStatus.
 */
namespace Ixritec.BusinessLayer.Objectives
{
    public enum ObjectiveStatus
    {
        NotStarted = 0,
        InProgress = 10,
        Completed = 20,
        Independent = 30,
        Optional = 40,
        MandatonyFulfilled = 50,
    }
}
