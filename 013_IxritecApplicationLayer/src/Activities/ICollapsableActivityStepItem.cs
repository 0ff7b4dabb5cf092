/*
 * Activity step list entries identified by a string key.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    internal interface ICollapsableActivityStepItem
    {
        #region Public members

        string Key { get; }

        #endregion
    }
}
