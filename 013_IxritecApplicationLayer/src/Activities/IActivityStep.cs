/*
 * Contract for one activity step: its type, suggestion and recommendation flags, status and unique
 * identifier, with async actions that mark it completed, not completed or to-do. StatusChanged is
 * the event for status changes.
 */
using System;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Activities
{
    public interface IActivityStep
    {
        #region Events

        event EventHandler StatusChanged;

        #endregion

        #region Public members

        ActivityStepType Type { get; }
        bool IsSuggestion { get; }
        bool IsRecommendation { get; }
        ActivityStepStatus Status { get; }
        bool CanMarkAsNotCompleted { get; }
        string UniqueIdentifier { get; }

        #endregion

        #region Public methods

        Task<bool> CanMarkAsTodoAsync();
        Task<string> GetDescriptionAsync();
        /// <summary>
        /// Returns a bool, unlike the other two mark methods.
        /// </summary>
        Task<bool> MarkAsCompletedAsync();
        Task MarkAsNotCompletedAsync();
        Task MarkAsTodoAsync();
        #endregion
    }
}
