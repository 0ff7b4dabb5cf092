/*
 * Formats the description text of a suggestion activity step.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public interface IActivityStepFormatter
    {
        #region Public methods

        string GetSuggestionActivityStepDescription();

        #endregion
    }
}
