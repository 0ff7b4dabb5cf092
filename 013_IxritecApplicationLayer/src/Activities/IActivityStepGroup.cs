/*
 * Labelled group of activity steps with a suggestion flag and a settable collapsed state.
 */
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Activities
{
    public interface IActivityStepGroup
    {
        #region Public members

        string Label { get; }
        bool IsSuggestion { get; }
        CollectionPresenter<IActivityStep> ActivitySteps { get; }
        bool IsCollapsed { get; set; }

        #endregion
    }
}
